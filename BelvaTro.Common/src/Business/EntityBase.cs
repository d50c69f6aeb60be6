/*
 * Serializable base for entities, carrying a string-keyed dictionary of extra property values
 * beside the declared members.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BelvaTro.Common.Data;
using System.Linq.Expressions;
using BelvaTro.Common.Logging;

namespace BelvaTro.Common.Business
{
    [Serializable]
    public class EntityBase
    {
        public Dictionary<string, object> ExtProperties = new Dictionary<string, object>();
    }
}
