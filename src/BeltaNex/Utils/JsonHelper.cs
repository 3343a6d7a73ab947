namespace BeltaNex.Utils
{
    using Newtonsoft.Json;

    public class JsonHelper
    {
        /// <summary>
        /// The object's JSON text, with the property names as they are.
        /// </summary>
        public string DataConvertToJson(object data)
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}
