-- Demo data of updates, plugins and retail users (stand-in demo setup): what the company has entered for its stores.
-- PELBEVO_PACKUPDATE: one software update ('SW') for every client of the company (SoaId NULL), a small file.
-- PELBEVO_PLUGINS: one plugin of store 02 with a small blob. PELBEVO_RETAIL_USER: one cashier of store 02 whose
-- password he has chosen himself (DataPwd set), so no change is forced.
IF NOT EXISTS (SELECT 1 FROM PELBEVO_PACKUPDATE WHERE Tipo = 'SW' AND Versione = '1.0.1')
    INSERT INTO PELBEVO_PACKUPDATE (SoaId, Tipo, Descrizione, Versione, NomeFile, Pacchetto, DataCreazione)
    VALUES (NULL, 'SW', 'BelvaTro POS 1.0.1', '1.0.1', 'BelvaTroPOS-1.0.1.txt',
            0x42656C766154726F20504F5320312E302E310A, GETDATE())
IF NOT EXISTS (SELECT 1 FROM PELBEVO_PLUGINS WHERE PluginName = 'EtichetteNegozio')
    INSERT INTO PELBEVO_PLUGINS (PluginName, PluginVer, PluginInfo, PluginBlob, Attivo, DataUpd, MagManuale, PluginDLL, Tipo, WhsCode)
    VALUES ('EtichetteNegozio', '1.0', 'Stampa etichette del negozio 02', 0x504C5547494E2D4554494348455454450A, 'Y', GETDATE(),
            'N', 'BelvaTro.Plugin.Etichette.dll', 'DLL', '02')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_RETAIL_USER WHERE UserCode = 'CASSA02')
    INSERT INTO PELBEVO_RETAIL_USER (UserCode, UserName, Password, WhsCode, Lingua, Attivo, DataPwd)
    VALUES ('CASSA02', 'Cassiere negozio 02', 'cassa02', '02', 0, 'Y', GETDATE())
