/*
 * Gives each API group the shared WeiboApp it reads tokens from.
 */
namespace Quavarel.WeiboSdk.Api
{
    public class BaseApi
    {
        public BaseApi(WeiboApp client)
        {
            Client = client;
        }

        protected WeiboApp Client { get; set; }
    }
}
