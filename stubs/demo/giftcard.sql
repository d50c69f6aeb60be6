-- Demo data of gift cards and vouchers (stand-in demo setup): what store 02 has entered before it issues one.
-- PELBEVO_GIFTCARD_TIPO: TipoVoucher 'G' gift card, 'A' financial deposit (TipoAcconto 'A' deposit, 'B' return voucher,
-- 'S' deposit on a suspended sale); WhsCode empty = every store. PELBEVO_GIFTCARD_CFG: the payment code of a type.
IF NOT EXISTS (SELECT 1 FROM PELBEVO_GIFTCARD_TIPO WHERE Code = 'GC02')
    INSERT INTO PELBEVO_GIFTCARD_TIPO (Code, Descrizione, Importo, GiorniValidita, WhsCode, TipoVoucher, TipoAcconto, SpendibileUnicaSoluzione)
    VALUES ('GC02', 'Gift card negozio 02', 50, 365, '02', 'G', NULL, 'N')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_GIFTCARD_TIPO WHERE Code = 'RESO02')
    INSERT INTO PELBEVO_GIFTCARD_TIPO (Code, Descrizione, Importo, GiorniValidita, WhsCode, TipoVoucher, TipoAcconto, SpendibileUnicaSoluzione)
    VALUES ('RESO02', 'Buono per reso negozio 02', 0, 90, '02', 'A', 'B', 'N')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_GIFTCARD_TIPO WHERE Code = 'ACC02')
    INSERT INTO PELBEVO_GIFTCARD_TIPO (Code, Descrizione, Importo, GiorniValidita, WhsCode, TipoVoucher, TipoAcconto, SpendibileUnicaSoluzione)
    VALUES ('ACC02', 'Acconto cliente negozio 02', 0, 180, '02', 'A', 'A', 'N')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_GIFTCARD_CFG WHERE Tipo = 'GC02')
    INSERT INTO PELBEVO_GIFTCARD_CFG (Tipo, ModPag_GiftCard) VALUES ('GC02', 'GIFT')
