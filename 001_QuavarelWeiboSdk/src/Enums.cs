/*
 * Choices the API methods turn into request values: FilterByAuthor and IsComment are sent as their
 * numbers, EmotionsLanguage and EmotionsType as their member names, and TimelineType only picks an
 * endpoint.
 */
namespace Quavarel.WeiboSdk
{
    public enum EmotionsLanguage
    {
        cnname = 0,
        twname = 1
    }

    public enum EmotionsType
    {
        face = 0,
        ani = 1,
        cartoon = 2
    }

    public enum FilterByAuthor
    {
        All = 0,
        MyFocus = 1,
        Strangers = 2
    }

    public enum IsComment
    {
        None = 0,
        ToCurrentStatus = 1,
        ToOriginStatus = 2,
        Both = 3
    }

    public enum TimelineType
    {
        Friends = 0,
        Home = 1,
        User = 2,
        Public = 3,
        Mentions = 4,
        Bilateral = 5
    }
}
