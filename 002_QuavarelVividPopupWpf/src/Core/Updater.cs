/*
 * Runs three fire-and-forget network tasks against the app's server: checking update.json for a
 * newer version, hitting a start-up statistics URL, and loading thanklist.xml into ThanksUsers.
 * Each method is async void, so callers cannot await it or catch its exceptions, and results
 * arrive later as popups in App.PopupDataList or entries in ThanksUsers. Failures are logged; the
 * statistics and thanks-list methods rethrow them while a debugger is attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Windows.Media.Imaging;
using System.Xml;
using Quavarel.VividPopup.Wpf.UI;
using Newtonsoft.Json;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class Updater
    {
        private App App { get; }

        public List<ThanksUser> ThanksUsers { get; set; } = new List<ThanksUser>();

        public Updater(App app)
        {
            App = app;
        }

        /// <summary>
        ///     检查更新
        /// </summary>
        public async void CheckUpdateAsync()
        {
            var client = new HttpClient();
            try
            {
                var upjson = await client.GetStringAsync(new Uri(AppRes.AppSaeUrl + "update.json", UriKind.Absolute));
                dynamic upobject = JsonConvert.DeserializeObject(upjson);
                // NetVersion is formatted to a string and parsed as a Version, so a remote "2.1.0"
                // against a running 2.0.5 queues the popup; a missing or malformed value throws
                // and is only logged by the catch.
                if (Version.Parse($"{upobject.NetVersion}") > AppRes.AppVersion)
                    App.PopupDataList.Add(new PopupData(
                        $"新博速读有新版啦!!新版版本：{upobject.NetVersion}({upobject.RealeseDate})；更新内容：{upobject.RealeseNotes}；下载地址：{upobject.UpdateUrl}",
                        "新博速读", null));
            }
            catch (Exception e)
            {
                Extend.Log("Updater.CheckUpdateAsync() Fail", e);
            }
        }

        /// <summary>
        ///     统计
        /// </summary>
        public async void StaticsAsync()
        {
            var client = new HttpClient();
            try
            {
                await client.GetAsync("http://stats.example/func.php?arg=incr-weibopopup-startup");
                Extend.Log("http://stats.example/func.php?arg=incr-weibopopup-startup ok");
            }
            catch (Exception e)
            {
                Extend.Log($"Updater.StaticsAsync() Fail {e.Message}");
                if (Debugger.IsAttached)
                    throw;
            }
        }

        /// <summary>
        ///     获取感谢名单
        /// </summary>
        public async void CheckThanksUserAsync()
        {
            var client = new HttpClient();
            XmlDocument xml;
            try
            {
                xml = new XmlDocument();
                // The response stream is loaded straight into the XmlDocument; a network or parse
                // failure returns early and leaves ThanksUsers unchanged.
                xml.Load(await client.GetStreamAsync(AppRes.AppSaeUrl + "thanklist.xml"));
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    throw;
                Extend.Log("Updater.client.GetStreamAsync(\"thanklist.xml\") Fail");
                return;
            }
            // The root element must be named List; any other root leaves ThanksUsers unchanged.
            var listNode = xml.SelectSingleNode("List");
            if (listNode == null) return;
            try
            {
                // Each child becomes one ThanksUser from its Name, Head, Link and Note attributes;
                // a missing attribute throws on InnerText, and because the one try surrounds the
                // loop, the remaining nodes are skipped while the users already added stay.
                foreach (XmlNode userNode in listNode.ChildNodes)
                {
                    var user = new ThanksUser();
                    // Nodes without an attribute collection, such as text or comment nodes, are
                    // skipped.
                    if (userNode.Attributes == null)
                        continue;
                    user.Name = userNode.Attributes["Name"].InnerText;
                    // An empty Head leaves the user's image unset instead of building a
                    // BitmapImage from an empty URI.
                    if (!string.IsNullOrEmpty(userNode.Attributes["Head"].InnerText))
                        user.Head = new BitmapImage(new Uri(userNode.Attributes["Head"].InnerText));
                    user.Link = userNode.Attributes["Link"].InnerText;
                    user.Notes = userNode.Attributes["Note"].InnerText;
                    ThanksUsers.Add(user);
                    Extend.Log($"Add ThanksUser:{user.Name} Ok");
                }
            }
            catch (Exception e)
            {
                Extend.Log("Updater.CheckThanksUserAsync() Fail", e);
            }
        }
    }
}
