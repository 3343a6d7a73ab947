/*
 * Data shapes for a check-event response: a wrapper whose Data list holds one
 * ALNOTECCheckEventResponse per event, with every event field held as a string.
 */
namespace TaldeTix.Entity
{
    using System.Collections.Generic;

    public class ALNOTECCheckEventUploadDataResponse
    {
        /// <summary>
        /// The auto-property has no initializer, so Data is null until it is assigned.
        /// </summary>
        public List<ALNOTECCheckEventResponse> Data
        {
            get;
            set;
        }
    }

    public class ALNOTECCheckEventResponse
    {
        public string terminalId//UUID
        {
            get;
            set;
        }
        /// <summary>
        /// Held as text, so no date parsing happens in this type.
        /// </summary>
        public string checkDate//@checkDate   datetime
        {
            get;
            set;
        }
        public string inspectionItem//@inspection_item    nvarchar(100)
        {
            get;
            set;
        }
        public string messages//@messages  varchar(1000)
        {
            get;
            set;
        }
        public string storeInfo//@store   varchar(50)
        {
            get;
            set;
        }
        public string type//@type  varchar(50)
        {
            get;
            set;
        }
    }
}
