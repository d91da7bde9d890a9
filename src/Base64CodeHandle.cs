using System;
using System.Text;

namespace soldera.largebatchmanage.common
{
    public static  class Base64CodeHandle
    {
        /// <summary>
        /// 将Json串转换为Base64串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string EnDataBase64(object data)
        {
            if (data == null)
            {
                return null;
            }
            // The text is UTF-8, codepage 65001, so the result decodes with DeCodeBase64new(65001, ...).
            // Any object is encoded through ToString(), not serialized as JSON.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data.ToString()));
        }
        /// <summary>
        /// Never throws on bad input: if the text is not valid Base64 or the codepage is unknown,
        /// the input string is returned unchanged.
        /// </summary>
        public static string DeCodeBase64new(int codepage, string encode)
        {
            string decode = "";
            try
            {
                byte[] bytes = Convert.FromBase64String(encode);

                decode = System.Text.Encoding.GetEncoding(codepage).GetString(bytes);
            }
            catch (Exception)
            {
                decode = encode; 
            }
            return decode;
        }

    }
}
