/*
 * The reply to a Bravadex (Odnoklassniki) API request: its text, the error (null or empty when the
 * request succeeded) and the status message ("OK" on success). A text holding a JSON object is
 * also readable as Object (whole numbers that fit an int as int, nested arrays as ArrayList), a text
 * holding a JSON array as Array; each is null when the text holds the other kind or no JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Bravadex.HTTP
{
    public class Response
    {
        public string message;

        private readonly string text;
        private readonly string error;
        private readonly Dictionary<string, object> jsonObject;
        private readonly ArrayList jsonArray;

        public Response(string text, string error = null, string message = null)
        {
            this.text = text;
            this.error = error;
            this.message = message ?? (string.IsNullOrEmpty(error) ? "OK" : error);

            object json = MiniJSON.Json.Deserialize(text);
            jsonObject = Convert(json) as Dictionary<string, object>;
            jsonArray = Convert(json) as ArrayList;
        }

        public string Text
        {
            get { return text; }
        }

        public string Error
        {
            get { return error; }
        }

        public Dictionary<string, object> Object
        {
            get { return jsonObject; }
        }

        public ArrayList Array
        {
            get { return jsonArray; }
        }

        private static object Convert(object value)
        {
            var dictionary = value as Dictionary<string, object>;
            if (dictionary != null)
            {
                var result = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> pair in dictionary)
                {
                    result.Add(pair.Key, Convert(pair.Value));
                }
                return result;
            }
            var list = value as List<object>;
            if (list != null)
            {
                var result = new ArrayList();
                foreach (object item in list)
                {
                    result.Add(Convert(item));
                }
                return result;
            }
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
            {
                return (int)(long)value;
            }
            return value;
        }
    }
}
