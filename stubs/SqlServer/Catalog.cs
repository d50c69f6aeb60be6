// Stand-in for Microsoft SQL Server: the sys.* / INFORMATION_SCHEMA catalog as views in the helper database belvatro_sys.
using System;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>
    /// Every object here is reported in schema 1 as dbo, and sys_schemas lists only dbo and sys,
    /// while a SQL Server database also lists schemas such as guest and INFORMATION_SCHEMA and can
    /// hold objects in other schemas.
    /// </summary>
    static class Catalog
    {
        /// <summary>
        /// Object ids come from CRC32 of the lower-cased database-qualified name with the sign bit
        /// cleared, so a dropped and recreated object gets its old id back and two different names
        /// can share one id; SQL Server assigns ids itself, keeps them unique within a database and
        /// gives a recreated object a new one.
        /// </summary>
        const string Oid = "belvatro_sys.oid";

        /// <summary>
        /// Several catalog columns hold fixed values: constraint create and modify dates are the
        /// time of the query, is_computed, is_included_column, is_disabled and both referential
        /// actions are always 0, sys_columns never reports a user type in user_type_id, and
        /// unique_index_id is 1 or 2 rather than the index_id given by sys_indexes. spt_values
        /// holds only the type 'P' numbers 0 to 2047, and database ids come from a name hash, where
        /// SQL Server gives master 1 and tempdb 2.
        /// </summary>
        static readonly string[] Script =
        {
            // SQL Server refuses over-long strings and missing NOT NULL values (also on a MariaDB started before this setting)
            "SET GLOBAL sql_mode = 'STRICT_ALL_TABLES,NO_ENGINE_SUBSTITUTION,NO_BACKSLASH_ESCAPES'",
            "CREATE DATABASE IF NOT EXISTS belvatro_sys",
            "CREATE DATABASE IF NOT EXISTS master",
            "CREATE DATABASE IF NOT EXISTS tempdb",
            // names MariaDB cannot keep: default and primary key constraint names, user types
            "CREATE TABLE IF NOT EXISTS belvatro_sys.cons (db VARCHAR(64) NOT NULL, tbl VARCHAR(64) NOT NULL, name VARCHAR(128) NOT NULL, type CHAR(2) NOT NULL, col VARCHAR(64), definition TEXT, create_date DATETIME DEFAULT CURRENT_TIMESTAMP, PRIMARY KEY (db, name), KEY tc (db, tbl, col))",
            "CREATE TABLE IF NOT EXISTS belvatro_sys.types (db VARCHAR(64) NOT NULL, name VARCHAR(128) NOT NULL, definition TEXT, PRIMARY KEY (db, name))",
            // procedures that run dynamic SQL: kept as T-SQL, run by the stand-in (Translator.ProcScope)
            "CREATE TABLE IF NOT EXISTS belvatro_sys.procs (db VARCHAR(64) NOT NULL, name VARCHAR(128) NOT NULL, definition LONGTEXT, create_date DATETIME DEFAULT CURRENT_TIMESTAMP, PRIMARY KEY (db, name))",
            "CREATE TABLE IF NOT EXISTS belvatro_sys.spt_values (name VARCHAR(35), number INT NOT NULL, type CHAR(3) NOT NULL, low INT, high INT, status INT DEFAULT 0, PRIMARY KEY (type, number))",
            "INSERT IGNORE INTO belvatro_sys.spt_values (number, type) SELECT seq, 'P' FROM belvatro_sys.seq_0_to_2047",
            // result types MariaDB widens: ISNULL of a smallint/tinyint column keeps its type ('' converts to 0, as on SQL Server)
            "CREATE OR REPLACE FUNCTION belvatro_sys.to_smallint(v VARCHAR(64)) RETURNS SMALLINT DETERMINISTIC RETURN IF(TRIM(v) = '', 0, v)",
            "CREATE OR REPLACE FUNCTION belvatro_sys.to_tinyint(v VARCHAR(64)) RETURNS TINYINT UNSIGNED DETERMINISTIC RETURN IF(TRIM(v) = '', 0, v)",
            "CREATE OR REPLACE FUNCTION belvatro_sys.oid(d VARCHAR(64), n VARCHAR(200)) RETURNS INT DETERMINISTIC RETURN CRC32(LOWER(CONCAT(d, '.', n))) & 2147483647",
            "CREATE OR REPLACE FUNCTION belvatro_sys.pk_name(d VARCHAR(64), t VARCHAR(64)) RETURNS VARCHAR(128) READS SQL DATA RETURN IFNULL((SELECT name FROM belvatro_sys.cons WHERE db = d AND tbl = t AND type = 'PK' LIMIT 1), CONCAT('PK_', t))",
            @"CREATE OR REPLACE FUNCTION belvatro_sys.object_id(cur VARCHAR(64), spec VARCHAR(400)) RETURNS INT READS SQL DATA
BEGIN
  DECLARE s VARCHAR(400) DEFAULT REPLACE(REPLACE(REPLACE(spec, '[', ''), ']', ''), '`', '');
  DECLARE n VARCHAR(200) DEFAULT LOWER(SUBSTRING_INDEX(s, '.', -1));
  DECLARE d VARCHAR(64) DEFAULT LOWER(cur);
  IF s IS NULL THEN RETURN NULL; END IF;
  IF LENGTH(s) - LENGTH(REPLACE(s, '.', '')) >= 2 THEN SET d = LOWER(SUBSTRING_INDEX(s, '.', 1)); END IF;
  IF EXISTS (SELECT 1 FROM information_schema.TABLES WHERE TABLE_SCHEMA = d AND TABLE_NAME = n)
     OR EXISTS (SELECT 1 FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = d AND ROUTINE_NAME = n)
     OR EXISTS (SELECT 1 FROM belvatro_sys.procs WHERE db = d AND name = n)
     OR EXISTS (SELECT 1 FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA = d AND TRIGGER_NAME = n)
     OR EXISTS (SELECT 1 FROM belvatro_sys.cons WHERE db = d AND name = n)
     OR EXISTS (SELECT 1 FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = d AND CONSTRAINT_NAME = n AND CONSTRAINT_TYPE <> 'PRIMARY KEY')
  THEN RETURN belvatro_sys.oid(d, n); END IF;
  RETURN NULL;
END",
            @"CREATE OR REPLACE FUNCTION belvatro_sys.object_name(cur VARCHAR(64), id INT) RETURNS VARCHAR(200) READS SQL DATA
BEGIN
  DECLARE r VARCHAR(200);
  SET r = (SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = cur AND belvatro_sys.oid(cur, TABLE_NAME) = id LIMIT 1);
  IF r IS NULL THEN SET r = (SELECT name FROM belvatro_sys.cons WHERE db = cur AND belvatro_sys.oid(cur, name) = id LIMIT 1); END IF;
  IF r IS NULL THEN SET r = (SELECT belvatro_sys.pk_name(cur, TABLE_NAME) FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = cur AND CONSTRAINT_TYPE = 'PRIMARY KEY' AND belvatro_sys.oid(cur, belvatro_sys.pk_name(cur, TABLE_NAME)) = id LIMIT 1); END IF;
  IF r IS NULL THEN SET r = (SELECT CONSTRAINT_NAME FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = cur AND CONSTRAINT_TYPE <> 'PRIMARY KEY' AND belvatro_sys.oid(cur, CONSTRAINT_NAME) = id LIMIT 1); END IF;
  IF r IS NULL THEN SET r = (SELECT ROUTINE_NAME FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = cur AND belvatro_sys.oid(cur, ROUTINE_NAME) = id LIMIT 1); END IF;
  IF r IS NULL THEN SET r = (SELECT name FROM belvatro_sys.procs WHERE db = cur AND belvatro_sys.oid(cur, name) = id LIMIT 1); END IF;
  IF r IS NULL THEN SET r = (SELECT TRIGGER_NAME FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA = cur AND belvatro_sys.oid(cur, TRIGGER_NAME) = id LIMIT 1); END IF;
  RETURN r;
END",
            @"CREATE OR REPLACE FUNCTION belvatro_sys.col_name(cur VARCHAR(64), id INT, colid INT) RETURNS VARCHAR(64) READS SQL DATA
RETURN (SELECT c.COLUMN_NAME FROM information_schema.TABLES t JOIN information_schema.COLUMNS c ON c.TABLE_SCHEMA = t.TABLE_SCHEMA AND c.TABLE_NAME = t.TABLE_NAME
        WHERE t.TABLE_SCHEMA = cur AND belvatro_sys.oid(cur, t.TABLE_NAME) = id AND c.ORDINAL_POSITION = colid LIMIT 1)",
            // per-connection snapshot of object and column names, so OBJECT_NAME / COL_NAME are index lookups
            "CREATE TABLE IF NOT EXISTS belvatro_sys.names (conn BIGINT NOT NULL, id INT NOT NULL, col INT NOT NULL, name VARCHAR(200), PRIMARY KEY (conn, id, col)) ENGINE=MEMORY",
            "CREATE OR REPLACE FUNCTION belvatro_sys.db_id(d VARCHAR(64)) RETURNS INT READS SQL DATA RETURN (SELECT CRC32(LOWER(SCHEMA_NAME)) & 32767 FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = d)",
            // sys.* of the current database
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_objects AS
SELECT TABLE_NAME AS name, {Oid}(TABLE_SCHEMA, TABLE_NAME) AS object_id, CAST(NULL AS INT) AS principal_id, 1 AS schema_id, 0 AS parent_object_id,
  IF(TABLE_TYPE = 'VIEW', 'V', 'U') AS type, IF(TABLE_TYPE = 'VIEW', 'VIEW', 'USER_TABLE') AS type_desc,
  IFNULL(CREATE_TIME, NOW()) AS create_date, IFNULL(UPDATE_TIME, IFNULL(CREATE_TIME, NOW())) AS modify_date, 0 AS is_ms_shipped
FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()
UNION ALL SELECT ROUTINE_NAME, {Oid}(ROUTINE_SCHEMA, ROUTINE_NAME), NULL, 1, 0, IF(ROUTINE_TYPE = 'PROCEDURE', 'P', 'FN'),
  IF(ROUTINE_TYPE = 'PROCEDURE', 'SQL_STORED_PROCEDURE', 'SQL_SCALAR_FUNCTION'), CREATED, LAST_ALTERED, 0
FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE()
UNION ALL SELECT name, {Oid}(db, name), NULL, 1, 0, 'P', 'SQL_STORED_PROCEDURE', create_date, create_date, 0 FROM belvatro_sys.procs WHERE db = DATABASE()
UNION ALL SELECT TRIGGER_NAME, {Oid}(TRIGGER_SCHEMA, TRIGGER_NAME), NULL, 1, {Oid}(EVENT_OBJECT_SCHEMA, EVENT_OBJECT_TABLE), 'TR', 'SQL_TRIGGER', IFNULL(CREATED, NOW()), IFNULL(CREATED, NOW()), 0
FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA = DATABASE()
UNION ALL SELECT name, {Oid}(db, name), NULL, 1, {Oid}(db, tbl), 'D', 'DEFAULT_CONSTRAINT', create_date, create_date, 0
FROM belvatro_sys.cons WHERE db = DATABASE() AND type = 'D'
UNION ALL SELECT IF(CONSTRAINT_TYPE = 'PRIMARY KEY', belvatro_sys.pk_name(TABLE_SCHEMA, TABLE_NAME), CONSTRAINT_NAME),
  {Oid}(TABLE_SCHEMA, IF(CONSTRAINT_TYPE = 'PRIMARY KEY', belvatro_sys.pk_name(TABLE_SCHEMA, TABLE_NAME), CONSTRAINT_NAME)), NULL, 1, {Oid}(TABLE_SCHEMA, TABLE_NAME),
  CASE CONSTRAINT_TYPE WHEN 'PRIMARY KEY' THEN 'PK' WHEN 'UNIQUE' THEN 'UQ' WHEN 'FOREIGN KEY' THEN 'F' ELSE 'C' END,
  CASE CONSTRAINT_TYPE WHEN 'PRIMARY KEY' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'UNIQUE' THEN 'UNIQUE_CONSTRAINT' WHEN 'FOREIGN KEY' THEN 'FOREIGN_KEY_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END,
  NOW(), NOW(), 0
FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE()",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_tables AS SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, create_date, modify_date, is_ms_shipped FROM belvatro_sys.sys_objects WHERE type = 'U'",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_views AS SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, create_date, modify_date, is_ms_shipped FROM belvatro_sys.sys_objects WHERE type = 'V'",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_procedures AS SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, create_date, modify_date, is_ms_shipped FROM belvatro_sys.sys_objects WHERE type = 'P'",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_triggers AS SELECT name, object_id, parent_object_id, type, type_desc, create_date, modify_date FROM belvatro_sys.sys_objects WHERE type = 'TR'",
            // system_type_id and max_length (bytes, -1 for MAX) as SQL Server gives them for the type the column was declared with
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_columns AS
SELECT object_id, name, column_id, type_name, CAST(system_type_id AS INT) AS system_type_id, CAST(system_type_id AS INT) AS user_type_id,
  CAST(CASE WHEN system_type_id IN (231, 239) AND chars IS NOT NULL AND chars <= 4000 THEN chars * 2
    WHEN system_type_id = 165 AND chars IS NOT NULL AND chars <= 8000 THEN chars
    WHEN system_type_id IN (231, 239, 165, 99) THEN -1
    WHEN system_type_id = 106 THEN CASE WHEN num_precision <= 9 THEN 5 WHEN num_precision <= 19 THEN 9 WHEN num_precision <= 28 THEN 13 ELSE 17 END
    ELSE CASE system_type_id WHEN 56 THEN 4 WHEN 127 THEN 8 WHEN 52 THEN 2 WHEN 48 THEN 1 WHEN 104 THEN 1 WHEN 62 THEN 8 WHEN 59 THEN 4
      WHEN 61 THEN 8 WHEN 42 THEN 8 WHEN 40 THEN 3 WHEN 41 THEN 5 WHEN 36 THEN 16 ELSE 8 END END AS INT) AS max_length,
  CAST(IFNULL(num_precision, 0) AS INT) AS `precision`, CAST(IFNULL(num_scale, 0) AS INT) AS scale, is_nullable, is_identity, 0 AS is_computed,
  IFNULL((SELECT {Oid}(k.db, k.name) FROM belvatro_sys.cons k WHERE k.db = DATABASE() AND k.tbl = c.tbl AND k.col = c.name AND k.type = 'D' LIMIT 1), 0) AS default_object_id
FROM (SELECT {Oid}(TABLE_SCHEMA, TABLE_NAME) AS object_id, TABLE_NAME AS tbl, COLUMN_NAME AS name, CAST(ORDINAL_POSITION AS INT) AS column_id, DATA_TYPE AS type_name,
  CASE WHEN DATA_TYPE = 'varchar' THEN 231 WHEN DATA_TYPE IN ('longtext', 'mediumtext', 'text') THEN 231
    WHEN DATA_TYPE = 'char' AND CHARACTER_MAXIMUM_LENGTH = 36 AND IFNULL(COLLATION_NAME, '') <> 'utf8mb4_bin' THEN 36 WHEN DATA_TYPE = 'char' THEN 239
    WHEN DATA_TYPE = 'int' THEN 56 WHEN DATA_TYPE = 'bigint' THEN 127 WHEN DATA_TYPE = 'smallint' THEN 52
    WHEN DATA_TYPE = 'tinyint' THEN IF(COLUMN_TYPE = 'tinyint(1)', 104, 48) WHEN DATA_TYPE = 'decimal' THEN 106
    WHEN DATA_TYPE = 'double' THEN 62 WHEN DATA_TYPE = 'float' THEN 59 WHEN DATA_TYPE = 'date' THEN 40 WHEN DATA_TYPE = 'time' THEN 41
    WHEN DATA_TYPE IN ('datetime', 'timestamp') THEN IF(DATETIME_PRECISION > 3, 42, 61)
    WHEN DATA_TYPE IN ('longblob', 'blob', 'mediumblob', 'varbinary', 'binary') THEN 165 ELSE 231 END AS system_type_id,
  IF(DATA_TYPE IN ('varchar', 'char', 'varbinary', 'binary'), CHARACTER_MAXIMUM_LENGTH, NULL) AS chars,
  NUMERIC_PRECISION AS num_precision, NUMERIC_SCALE AS num_scale, IS_NULLABLE = 'YES' AS is_nullable, EXTRA LIKE '%auto_increment%' AS is_identity
FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()) c",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_syscolumns AS SELECT object_id AS id, column_id AS colid, name, max_length AS length FROM belvatro_sys.sys_columns",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_default_constraints AS
SELECT k.name, {Oid}(k.db, k.name) AS object_id, {Oid}(k.db, k.tbl) AS parent_object_id, CAST(c.ORDINAL_POSITION AS INT) AS parent_column_id,
  k.definition, 'D' AS type, 'DEFAULT_CONSTRAINT' AS type_desc, 1 AS schema_id, k.create_date
FROM belvatro_sys.cons k JOIN (SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() LIMIT 100000000) c ON c.TABLE_SCHEMA = k.db AND c.TABLE_NAME = k.tbl AND c.COLUMN_NAME = k.col
WHERE k.db = DATABASE() AND k.type = 'D'",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_key_constraints AS SELECT name, object_id, parent_object_id, type, type_desc, schema_id, IF(type = 'PK', 1, 2) AS unique_index_id FROM belvatro_sys.sys_objects WHERE type IN ('PK', 'UQ')",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_indexes AS
SELECT DISTINCT {Oid}(s.TABLE_SCHEMA, s.TABLE_NAME) AS object_id,
  IF(s.INDEX_NAME = 'PRIMARY', belvatro_sys.pk_name(s.TABLE_SCHEMA, s.TABLE_NAME), s.INDEX_NAME) AS name,
  CAST(IF(s.INDEX_NAME = 'PRIMARY', 1, CRC32(LOWER(s.INDEX_NAME)) % 30000 + 2) AS INT) AS index_id,
  IF(s.INDEX_NAME = 'PRIMARY', 1, 2) AS type, IF(s.INDEX_NAME = 'PRIMARY', 'CLUSTERED', 'NONCLUSTERED') AS type_desc,
  s.NON_UNIQUE = 0 AS is_unique, s.INDEX_NAME = 'PRIMARY' AS is_primary_key,
  EXISTS (SELECT 1 FROM information_schema.TABLE_CONSTRAINTS u WHERE u.CONSTRAINT_SCHEMA = s.TABLE_SCHEMA AND u.TABLE_NAME = s.TABLE_NAME AND u.CONSTRAINT_NAME = s.INDEX_NAME AND u.CONSTRAINT_TYPE = 'UNIQUE') AS is_unique_constraint,
  0 AS is_hypothetical, 0 AS is_disabled, 1 AS data_space_id
FROM information_schema.STATISTICS s WHERE s.TABLE_SCHEMA = DATABASE() AND s.INDEX_NAME <> 'bel_ai'",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_index_columns AS
SELECT {Oid}(s.TABLE_SCHEMA, s.TABLE_NAME) AS object_id, CAST(IF(s.INDEX_NAME = 'PRIMARY', 1, CRC32(LOWER(s.INDEX_NAME)) % 30000 + 2) AS INT) AS index_id,
  CAST(s.SEQ_IN_INDEX AS INT) AS index_column_id, CAST(c.ORDINAL_POSITION AS INT) AS column_id, CAST(s.SEQ_IN_INDEX AS INT) AS key_ordinal,
  0 AS is_included_column, IFNULL(s.COLLATION, 'A') = 'D' AS is_descending_key
FROM information_schema.STATISTICS s JOIN (SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() LIMIT 100000000) c ON c.TABLE_SCHEMA = s.TABLE_SCHEMA AND c.TABLE_NAME = s.TABLE_NAME AND c.COLUMN_NAME = s.COLUMN_NAME
WHERE s.TABLE_SCHEMA = DATABASE() AND s.INDEX_NAME <> 'bel_ai'",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_foreign_keys AS
SELECT r.CONSTRAINT_NAME AS name, {Oid}(r.CONSTRAINT_SCHEMA, r.CONSTRAINT_NAME) AS object_id, {Oid}(r.CONSTRAINT_SCHEMA, r.TABLE_NAME) AS parent_object_id,
  {Oid}(r.UNIQUE_CONSTRAINT_SCHEMA, r.REFERENCED_TABLE_NAME) AS referenced_object_id, 'F' AS type, 'FOREIGN_KEY_CONSTRAINT' AS type_desc, 1 AS schema_id,
  0 AS is_disabled, 0 AS is_not_trusted, 0 AS delete_referential_action, 0 AS update_referential_action
FROM information_schema.REFERENTIAL_CONSTRAINTS r WHERE r.CONSTRAINT_SCHEMA = DATABASE()",
            $@"CREATE OR REPLACE VIEW belvatro_sys.sys_foreign_key_columns AS
SELECT {Oid}(k.CONSTRAINT_SCHEMA, k.CONSTRAINT_NAME) AS constraint_object_id, CAST(k.ORDINAL_POSITION AS INT) AS constraint_column_id,
  {Oid}(k.TABLE_SCHEMA, k.TABLE_NAME) AS parent_object_id, CAST(pc.ORDINAL_POSITION AS INT) AS parent_column_id,
  {Oid}(k.REFERENCED_TABLE_SCHEMA, k.REFERENCED_TABLE_NAME) AS referenced_object_id, CAST(rc.ORDINAL_POSITION AS INT) AS referenced_column_id
FROM information_schema.KEY_COLUMN_USAGE k
JOIN (SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() LIMIT 100000000) pc ON pc.TABLE_SCHEMA = k.TABLE_SCHEMA AND pc.TABLE_NAME = k.TABLE_NAME AND pc.COLUMN_NAME = k.COLUMN_NAME
JOIN (SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION FROM information_schema.COLUMNS LIMIT 100000000) rc ON rc.TABLE_SCHEMA = k.REFERENCED_TABLE_SCHEMA AND rc.TABLE_NAME = k.REFERENCED_TABLE_NAME AND rc.COLUMN_NAME = k.REFERENCED_COLUMN_NAME
WHERE k.TABLE_SCHEMA = DATABASE() AND k.REFERENCED_TABLE_NAME IS NOT NULL",
            @"CREATE OR REPLACE VIEW belvatro_sys.sys_types AS
SELECT t.name, CAST(t.id AS INT) AS system_type_id, CAST(t.id AS INT) AS user_type_id, 4 AS schema_id, 0 AS is_user_defined, 0 AS is_table_type, 1 AS is_nullable
FROM (SELECT 'int' AS name, 56 AS id UNION ALL SELECT 'bigint', 127 UNION ALL SELECT 'smallint', 52 UNION ALL SELECT 'tinyint', 48 UNION ALL SELECT 'bit', 104
  UNION ALL SELECT 'decimal', 106 UNION ALL SELECT 'numeric', 108 UNION ALL SELECT 'money', 60 UNION ALL SELECT 'float', 62 UNION ALL SELECT 'real', 59
  UNION ALL SELECT 'datetime', 61 UNION ALL SELECT 'datetime2', 42 UNION ALL SELECT 'date', 40 UNION ALL SELECT 'time', 41 UNION ALL SELECT 'char', 175
  UNION ALL SELECT 'varchar', 167 UNION ALL SELECT 'nchar', 239 UNION ALL SELECT 'nvarchar', 231 UNION ALL SELECT 'text', 35 UNION ALL SELECT 'ntext', 99
  UNION ALL SELECT 'varbinary', 165 UNION ALL SELECT 'binary', 173 UNION ALL SELECT 'image', 34 UNION ALL SELECT 'uniqueidentifier', 36 UNION ALL SELECT 'xml', 241) t
UNION ALL SELECT name, 243, CAST(256 + (CRC32(name) % 10000) AS INT), 1, 1, 1, 0 FROM belvatro_sys.types WHERE db = DATABASE()",
            "CREATE OR REPLACE VIEW belvatro_sys.sys_schemas AS SELECT 'dbo' AS name, 1 AS schema_id, 1 AS principal_id UNION ALL SELECT 'sys', 4, 4",
            "CREATE OR REPLACE VIEW belvatro_sys.sys_databases AS SELECT SCHEMA_NAME AS name, CRC32(LOWER(SCHEMA_NAME)) & 32767 AS database_id, 0 AS state FROM information_schema.SCHEMATA",
            // INFORMATION_SCHEMA of the current database, with SQL Server's constraint names
            @"CREATE OR REPLACE VIEW belvatro_sys.is_tables AS SELECT TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, IF(TABLE_TYPE = 'VIEW', 'VIEW', 'BASE TABLE') AS TABLE_TYPE FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()",
            @"CREATE OR REPLACE VIEW belvatro_sys.is_columns AS SELECT TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, CAST(ORDINAL_POSITION AS INT) AS ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE,
  CASE DATA_TYPE WHEN 'varchar' THEN 'nvarchar' WHEN 'char' THEN 'nchar' WHEN 'longtext' THEN 'nvarchar' WHEN 'longblob' THEN 'varbinary' WHEN 'double' THEN 'float' ELSE DATA_TYPE END AS DATA_TYPE,
  CAST(IF(DATA_TYPE IN ('longtext', 'longblob', 'text', 'mediumtext'), -1, CHARACTER_MAXIMUM_LENGTH) AS INT) AS CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE
FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()",
            @"CREATE OR REPLACE VIEW belvatro_sys.is_table_constraints AS SELECT TABLE_SCHEMA AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA,
  IF(CONSTRAINT_TYPE = 'PRIMARY KEY', belvatro_sys.pk_name(TABLE_SCHEMA, TABLE_NAME), CONSTRAINT_NAME) AS CONSTRAINT_NAME,
  TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_TYPE, 'NO' AS IS_DEFERRABLE, 'NO' AS INITIALLY_DEFERRED
FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE()",
            @"CREATE OR REPLACE VIEW belvatro_sys.is_key_column_usage AS SELECT TABLE_SCHEMA AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA,
  IF(CONSTRAINT_NAME = 'PRIMARY', belvatro_sys.pk_name(TABLE_SCHEMA, TABLE_NAME), CONSTRAINT_NAME) AS CONSTRAINT_NAME,
  TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, CAST(ORDINAL_POSITION AS INT) AS ORDINAL_POSITION
FROM information_schema.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA = DATABASE()",
            @"CREATE OR REPLACE VIEW belvatro_sys.is_views AS SELECT TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, VIEW_DEFINITION FROM information_schema.VIEWS WHERE TABLE_SCHEMA = DATABASE()",
            @"CREATE OR REPLACE VIEW belvatro_sys.is_routines AS SELECT ROUTINE_SCHEMA AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, ROUTINE_NAME, ROUTINE_TYPE, ROUTINE_DEFINITION FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE()
UNION ALL SELECT db, 'dbo', name, 'PROCEDURE', definition FROM belvatro_sys.procs WHERE db = DATABASE()",
        };

        public static void Install(string cs)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var c = new MySqlConnection(cs);
                    c.Open();
                    foreach (var s in Script) using (var cmd = new MySqlCommand(s, c)) cmd.ExecuteNonQuery();
                    return;
                }
                catch (MySqlException) when (attempt < 20) { System.Threading.Thread.Sleep(500); }
            }
        }
    }
}
