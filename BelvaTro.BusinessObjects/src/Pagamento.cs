using System;
using System.Xml.Serialization;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	/// <summary>
	/// Marked Serializable and kept with public settable properties so it can go through XML
	/// serialization.
	/// </summary>
	[Serializable]
	public class Pagamento : EntityBase
	{
            #region Property Economiche

            /// <summary>
            ///Identificativo riga pagamento (PK)
            /// </summary>
            public int ID { get; set; }

            /// <summary>
            ///Identificativo riga pagamento locale
            /// </summary>
            public int ID_Locale { get; set; }      

            /// <summary>
            ///Riferimento al documento SAP
            /// </summary>
            public int ID_Riga { get; set; }

            /// <summary>
            ///Riferimento al documento (Doc Num)
            /// </summary>
            public int DocEntry { get; set; }

            
            /// <summary>
            ///Codice pagamento
            /// </summary>
            public string CodPag { get; set; }

            /// <summary>
            ///Tipo Pagamento
            /// </summary>
            public string TipPag { get; set; }

            ///<summary>
            ///Importo netto del pagamento
            /// </summary>
            public decimal Importo { get; set; }

            /// <summary>
            ///Importo nella divisa estera
            /// </summary>
            public decimal ImpDiv { get; set; }

            /// <summary>
            ///Numero cassa
            /// </summary>
            public int NumCas { get; set; }

            /// <summary>
            ///Codice magazzino testata
            /// </summary>
            public string CodMag { get; set; }

            /// <summary>
            ///Numero scontrino fiscale
            /// </summary>
            public int NumSco { get; set; } = 0;

            /// <summary>
            ///Codice divisa
            /// </summary>
            public string CodDiv { get; set; }

            /// <summary>
            ///Cambio della divisa pagata
            /// </summary>
            public decimal CamDiv { get; set; }

            /// <summary>
            /// Riferimento a DocNum per i FID
            /// </summary>
            public int ID_Doc { get; set; }
            /// <summary>
            /// Holds the object type of the document that ID_Doc points to; the pair is read
            /// together.
            /// </summary>
            public int ObjType_Doc { get; set; }

            /// <summary>
            /// Card terminal references for the payment; the fields ending in V hold the matching
            /// void data.
            /// </summary>
            public string PosSTAN { get; set; }
            public string PosTid { get; set; }
            public string PosOpn { get; set; }
            public string PosCardId { get; set; }
            public string PosPAN { get; set; }
            public string PosAcqid { get; set; }
            public string PosOpnV { get; set; }
            public string PosSTANV { get; set; }
            /// <summary>
            /// A string, not a DateTime, so no date parsing happens during serialization.
            /// </summary>
            public string VoidDate { get; set; }

        #endregion

            /// <summary>
            /// Numero scontrino fiscale
            /// </summary>
            public int NumTicket { get; set; }
        }
}
