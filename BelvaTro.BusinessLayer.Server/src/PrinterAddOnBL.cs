using System;
using BelvaTro.Common.Business;
using SAPbobsCOM;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Servizi di stampa dell'add-on: tipi oggetto SAP dei documenti di riferimento.
    /// </summary>
    public class PrinterAddOnBL : BaseBL
    {
        /// <summary>
        /// Tipo oggetto SAP (ObjType) del documento di riferimento.
        /// </summary>
        public static int GetObjectTypeDocument(DocumentoRiferimentoType tipoDocumento)
        {
            switch (tipoDocumento)
            {
                case DocumentoRiferimentoType.TrasferimentoDiMagazzino:
                    return (int)BoObjectTypes.oStockTransfer;
                default:
                    throw new ArgumentException("Tipo documento di riferimento non gestito: " + tipoDocumento);
            }
        }
    }
}
