CREATE FUNCTION [dbo].[NumTableFields] (@TabellaBase nvarchar(128), @TabellaDest nvarchar(128))
RETURNS int
AS
BEGIN
    -- Number of columns that differ (by name, type or length) between the two tables; 0 = same definition.
    RETURN (
        (SELECT COUNT(*) FROM sys.columns b
          WHERE b.object_id = OBJECT_ID(@TabellaBase)
            AND NOT EXISTS (SELECT 1 FROM sys.columns d
                             WHERE d.object_id = OBJECT_ID(@TabellaDest) AND d.name = b.name
                               AND d.system_type_id = b.system_type_id AND d.max_length = b.max_length))
      + (SELECT COUNT(*) FROM sys.columns d
          WHERE d.object_id = OBJECT_ID(@TabellaDest)
            AND NOT EXISTS (SELECT 1 FROM sys.columns b
                             WHERE b.object_id = OBJECT_ID(@TabellaBase) AND b.name = d.name))
    )
END
