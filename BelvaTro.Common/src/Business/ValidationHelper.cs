/*
 * Static helpers that each take a list of codes and a Database and return a list of strings. Every
 * one returns a new empty list without touching the database or the input list, so callers get no
 * results back from any of them.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common.Data;
using System.Linq;

namespace BelvaTro.Common.Business
{
    public static class ValidationHelper
    {
        public static List<string> CheckOITM(List<string> ListItemCode,Database database)
        {
            List<string> Res = new List<string>();
            
            string Query="";
            Query = " Select * from PELBEVO_VEN_S WHERE ID_RIGA=@id";
            return Res;
            
        }
        public static List<string> CheckOWHS(List<string> ListWhsCode,Database database)
        {
            List<string> Res = new List<string>();
            return Res;
        }
        public static List<string> CheckOCRD(List<string> ListCardCode,Database database)
        {
            List<string> Res = new List<string>();
            return Res;
        }
    }
}
