/*
 * Holds one call record whose constructor fills in working defaults: empty strings for the text
 * fields, status -3, priority scp_Low, objType "191", isQueue "N", and a creation date and time
 * taken from the local clock. Every other numeric and date field keeps its type default, and
 * CampiUtente stays null until a caller assigns a dictionary.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class ChiamataDiServizio : EntityBase
    {
        /// <summary>
        /// scp_High has the value 0, so default(BoSvcCallPriorities) is High. The constructor
        /// therefore sets Low explicitly.
        /// </summary>
        public enum BoSvcCallPriorities
        {
            scp_High = 0,
            scp_Low = 1,
            scp_Medium = 2
        }

        public ChiamataDiServizio()
        {
            this.subject = "";
            this.customer = "";
            this.custmrName = "";
            this.manufSN = "";
            this.internalSN = "";
            this.itemCode = "";
            this.itemName = "";
            // status starts at -3, not 0, so a zero check does not recognise a freshly built call.
            this.status = -3;
            this.priority = BoSvcCallPriorities.scp_Low;
            this.descrption = "";
            this.objType = "191";
            // DateTime.Now.Date drops the time part, which is stored separately in createTime.
            this.createDate = DateTime.Now.Date;
            // The hour is written unpadded and the minute padded to two digits, and the result is
            // parsed as a number: 9:05 gives "905", which becomes 905, and 14:30 gives 1430. The
            // largest value, 2359, fits in Int16.
            this.createTime = Int16.Parse(DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString("00"));
            this.resolution = "";
            this.isQueue = "N";
        }

        public int CallID { get; set; }
        public string subject { get; set; }
        public string customer { get; set; }
        public string custmrName { get; set; }
        public int contctCode { get; set; }
        public string manufSN { get; set; }
        public string internalSN { get; set; }
        public int contractID { get; set; }
        public DateTime cntrctDate { get; set; }
        public DateTime resolDate { get; set; }
        public Int16 resolTime { get; set; }
        public Int16 origin { get; set; }
        public string itemCode { get; set; }
        public string itemName { get; set; }
        public Int16 itemGroup { get; set; }
        public Int16 status { get; set; }
        public BoSvcCallPriorities priority { get; set; }
        public Int16 callType { get; set; }
        public Int16 problemTyp { get; set; }
        public Int16 assignee { get; set; }
        public string descrption { get; set; }
        public string objType { get; set; }
        public Int16 userSign { get; set; }
        public DateTime createDate { get; set; }
        public Int16 createTime { get; set; }
        public DateTime closeDate { get; set; }
        public Int16 closeTime { get; set; }
        public Int16 userSign2 { get; set; }
        public DateTime updateDate { get; set; }
        public string resolution { get; set; }
        public string isQueue { get; set; }
        public DateTime resolOnDat { get; set; }
        public Int16 resolOnTim { get; set; }
        public DateTime respByDate { get; set; }
        public Int16 respByTime { get; set; }
        public DateTime respOnDate { get; set; }
        public Int16 respOnTime { get; set; }
        public int docNum { get; set; }
        public Int16 series { get; set; }
        /// <summary>
        /// CampiUtente is not set by the constructor, so it must be assigned before any entry is
        /// added.
        /// </summary>
        public Dictionary<string, string> CampiUtente { get; set; }
    }

}
