// Stand-in for UnityEngine.WWW (headless: done at once; file:// and jar:file:// read local files, http(s) goes to the in-process WebServers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        byte[] bytesValue = new byte[0];

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var local = WebServers.LocalFile(url);
            if (local != null)
            {
                if (File.Exists(local)) bytesValue = File.ReadAllBytes(local);
                else error = "Couldn't open file " + local;
                isDone = true;
                return;
            }
            var data = WebServers.Describe(postData == null ? "GET" : "POST", url, headers, postData, 0);
            string failure;
            var response = WebServers.Answer(data, out failure);
            if (response == null) error = failure;
            else
            {
                bytesValue = response.body ?? new byte[0];
                responseHeaders = new Dictionary<string, string>(response.headers ?? new Dictionary<string, string>());
                responseHeaders["STATUS"] = "HTTP/1.1 " + response.status + (response.status >= 400 ? " " + WebServers.Reason(response.status) : " OK");
                if (response.status >= 400) error = response.status + " " + WebServers.Reason(response.status);
            }
            isDone = true;
        }

        public string url { get; private set; }

        public bool isDone { get; private set; }

        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        public string error { get; private set; }

        public byte[] bytes
        {
            get { return bytesValue; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytesValue); }
        }

        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        /// <summary>
        /// This does nothing, unlike Unity, which aborts an unfinished download and frees its data.
        /// Here the request is already finished when the constructor returns.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
