/*
 * Builds the key and value pairs that the API methods send. Text, number and token values fill
 * Value, while a file fills only FileValue and leaves Value null.
 */
using System.IO;

namespace Quavarel.WeiboSdk.Api
{
    public class Para
    {
        public static Para Form(string key, string value)
        {
            return new Para
            {
                Key = key,
                Value = value
            };
        }

        /// <summary>
        /// Calling ToString on a null int? does not throw, so unset optional numbers pass straight
        /// through without a check.
        /// </summary>
        public static Para Form(string key, int? value)
        {
            return new Para
            {
                Key = key,
                Value = value.ToString()
            };
        }

        public static Para Form(string key, ulong? value)
        {
            return new Para
            {
                Key = key,
                Value = value.ToString()
            };
        }

        public static Para Form(string key, FileInfo value)
        {
            return new Para
            {
                Key = key,
                FileValue = value
            };
        }

        /// <summary>
        /// Reads AccessToken at the moment the pair is built, so the token must be set on the
        /// client before a request array is created.
        /// </summary>
        public static Para FormAuth(WeiboApp client)
        {
            return new Para
            {
                Key = "access_token",
                Value = client.AccessToken
            };
        }


        public string Key { get; set; }
        public string Value { get; set; }
        public FileInfo FileValue { get; set; }
    }
}
