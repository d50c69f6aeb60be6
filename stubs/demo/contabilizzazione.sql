-- Demo data of the posting of the stores' sales to SAP (company database), as a store enters it before the job:
-- the customer C00002 that stands for the anonymous sales of store 02 (its "corrispettivi") and the store's link
-- to it (PELBEVO_OWHS_S1.BpAssociato). Runs again without harm.
IF NOT EXISTS (SELECT 1 FROM OCRD WHERE CardCode = 'C00002')
    INSERT INTO OCRD (CardCode, CardName, CardType, GroupCode, Address, ZipCode, City, Country, State1, Currency, GroupNum, VatGroup, ListNum, CreateDate) VALUES
        ('C00002', 'Corrispettivi negozio 02', 'C', 100, 'Corso Buenos Aires 10', '20124', 'Milano', 'IT', 'MI', 'EUR', 1, 'S22', 1, GETDATE())
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'C00002' WHERE WhsCode = '02' AND ISNULL(BpAssociato, '') = ''
