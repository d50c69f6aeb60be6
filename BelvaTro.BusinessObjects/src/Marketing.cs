/*
 * Data holders that describe a marketing activity and the filters it carries. MarketingActivity
 * owns one instance each of Marketing_Addresses, Marketing_PDV and Marketing_ItemFilter, created
 * by field initializers. It adds card, location, age, date-range and size criteria, plus SMS,
 * e-mail and mailing content. All members are public fields rather than properties, and every
 * class is marked Serializable.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class Marketing_Addresses : BelvaTro.Common.Business.EntityBase
    {
        public string MktgCode;
        /// <summary>
        /// Each of these dictionaries is keyed by string. Add with a key already present throws
        /// ArgumentException, while the indexer overwrites the existing value.
        /// </summary>
        public Dictionary<string, string> EMailAddressList;
        public Dictionary<string, string> SMSNumberList;
        public Dictionary<string, string> MailingAddressList;

        public Marketing_Addresses()
        {
            MktgCode = "";
            EMailAddressList = new Dictionary<string, string>();
            SMSNumberList = new Dictionary<string, string>();
            MailingAddressList = new Dictionary<string, string>();
        }
    }

    [Serializable]
    public class Marketing_ItemFilter : BelvaTro.Common.Business.EntityBase
    {
        /// <summary>
        /// Unlike the other two helper classes, this MktgCode has no initializer and starts as
        /// null. The DateTime bounds below start at DateTime.MinValue.
        /// </summary>
        public string MktgCode;
        public bool filterByPurchased, filterByNotPurchased;
        public Dictionary<string, string> PurchasedList;
        public Dictionary<string, string> NotPurchasedList;
        public Dictionary<int, string> WeekDayPurchase;
        public Dictionary<int, string> WeekDayNotPurchase;
        public DateTime PrcFromDate;
        public DateTime PrcToDate;
        public DateTime PrcNoFromDate;
        public DateTime PrcNoToDate;

        public Marketing_ItemFilter()
        {
            PurchasedList = new Dictionary<string, string>();
            NotPurchasedList = new Dictionary<string, string>();
            WeekDayPurchase = new Dictionary<int, string>();
            WeekDayNotPurchase = new Dictionary<int, string>();
        }
    }

    [Serializable]
    public class Marketing_PDV : BelvaTro.Common.Business.EntityBase
    {
        public string MktgCode;
        public List<string> PDVList;

        public Marketing_PDV()
        {
            PDVList = new List<string>();
            MktgCode = "";
        }
    }

    [Serializable]
    public class MarketingActivity : BelvaTro.Common.Business.EntityBase
    {
        /// <summary>
        /// This MktgCode is separate from the MktgCode fields of oAddresses, oPDV and oItmFilter,
        /// and nothing in these classes keeps them in step.
        /// </summary>
        public string MktgCode;
        public List<string> NumCardList;
        public string MktgDescription;
        /// <summary>
        /// The constructor sets both CAP bounds to -1, as it does AgeFrom and AgeTo, so a new
        /// activity holds -1 rather than 0 in all four bounds.
        /// </summary>
        public int CAP_From, CAP_To;
        public List<string> CardTypeList;
        public List<string> ProvList;
        /// <summary>
        /// CustomerNamesList and NamesList have no initializer and stay null, unlike CardTypeList,
        /// ProvList and NumCardList.
        /// </summary>
        public List<string> CustomerNamesList;
        public DateTime ActDate;
        public string Note;
        public bool ViaSMS, ViaEMail, ViaMailing;
        public string SMSText, EMailText;
        /// <summary>
        /// Both attachment byte arrays are null until assigned.
        /// </summary>
        public byte[] EMailAttachment;
        public byte[] MailingAttachment;
        public string SveCod;
        public string SveSubCod;
        public DateTime PeriodFromDate, PeriodToDate, PeriodFromDate2, PeriodToDate2, PeriodFromDate3, PeriodToDate3;
        public string PrjCod;
        public bool UsingExtSource;
        public string ExtPath;
        public List<string> NamesList;
        public string Sesso;
        public DateTime BirthFrom, BirthTo;
        public int AgeFrom, AgeTo;
        public string StatoCivile;
        public string Cappello, Abito, CapoSpalla, Cintura, IntimoSup, IntimoInf, Guanti, Scarpe;
        public bool CardLogged;

        /// <summary>
        /// Field initializers run before the constructor body, so these three objects already exist
        /// when the constructor fills the lists and bounds.
        /// </summary>
        public Marketing_Addresses oAddresses = new Marketing_Addresses();
        public Marketing_PDV oPDV = new Marketing_PDV();
        public Marketing_ItemFilter oItmFilter = new Marketing_ItemFilter();

        public MarketingActivity()
        {
            CardTypeList = new List<string>();
            ProvList = new List<string>();

            NumCardList = new List<string>();

            AgeFrom = -1;
            AgeTo = -1;
            CAP_From = -1;
            CAP_To = -1;
        }
    }
}
