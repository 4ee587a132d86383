// Part of the stand-in for the web sites: scheme://host/path?query becomes a request for /host/path?query on the local server.
using System;
using System.Net;

namespace Stubs.Sites
{
    internal class LocalRequestCreator : IWebRequestCreate
    {
        private int m_Port;

        public LocalRequestCreator(int port)
        {
            m_Port = port;
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateHttp("http://127.0.0.1:" + m_Port + "/" + uri.Host + uri.PathAndQuery);
        }
    }
}
