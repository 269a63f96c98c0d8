/*
 * Records the outcome for one object in a fleet import: its type, its name, the action taken and
 * the result text, all kept as plain strings.
 */
using System;

namespace Pelvotra.M1.Win.Client
{
    public class ImportDetails              
    {
        /// <summary>
        /// All four backing fields start as empty strings, so an unset property reads as empty
        /// rather than null. The setters store any value as given, null included.
        /// </summary>
        private string sObjectName = string.Empty;
        public string ObjectType
        {
            get { return sObjectType; }
            set { sObjectType = value; }
        }

        public string ObjectName
        {
            get { return this.sObjectName; }
            set { this.sObjectName = value; }
        }

        private string sActionString = string.Empty;
        public string Action
        {
            get { return this.sActionString; }
            set { this.sActionString = value; }
        }

        private string sResultString = string.Empty;
        public string Result
        {
            get { return this.sResultString; }
            set { this.sResultString = value; }
        }
        private string sObjectType = string.Empty;
    }
}
