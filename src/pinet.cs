/*
 * Sends form-encoded HTTP POST requests over raw TCP sockets, either direct (with TLS for https)
 * or through a plain HTTP proxy, and returns the response status, body and body encoding. pinet
 * holds the target URL and the proxy host and port. HTTPPost takes a pooled CTCPClientCnx for that
 * host, port and proxy, then connects or reuses its socket. It writes the request line, headers
 * and body, then parses the status line, the headers and either a Content-Length or chunked body
 * into a MemoryStream. Session cookies go out from pi_user and lang, and Set-Cookie replies update
 * the same pi_user; each connection is then handed back through ReleaseCnx.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using UnityEngine;
using System.Threading;
using System.Collections.Generic;

public class pinet
{
    /// <summary>
    /// Proxy host and port, decoded once by the constructor; an empty host or a port of 0 means
    /// requests go straight to the URL's host.
    /// </summary>
    string _proxyHost = string.Empty;
    int _proxyPort = 0;
    /// <summary>
    /// Target URL with the timecache value already appended; null when the constructor's URL could
    /// not be parsed.
    /// </summary>
    Uri _url = null;

    /// <summary>
    /// Builds the request URL first, then decodes the proxy; a failure in either step is logged
    /// rather than thrown.
    /// </summary>
    public pinet(string url, string proxyUrl)
    {
        _url = null;

        try
        {
            Uri u = new Uri(url);
            // Appends the seconds since the Unix epoch as a "timecache" query value (after "&" when
            // the URL already has a query), so each instance posts to a different URL and caches
            // do not reuse a response. If the URL fails to parse, the error is logged and _url
            // stays null; GetCnx then rejects the null URL with "BAD URL", so the post fails
            // without throwing.
            _url = new Uri(u.AbsoluteUri + (u.Query.Length > 0 ? "&" : "?") + "timecache=" + (int)((DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        ProxyDecode(proxyUrl, out _proxyHost, out _proxyPort);
    }

    /// <summary>
    /// The empty proxy string decodes to an empty host and port 0, so proxy mode stays off.
    /// </summary>
    public pinet(string url)
        : this(url, string.Empty)
    {
    }

    /// <summary>
    /// An empty URL cannot be parsed, so this instance has a null Url until the setter gives it
    /// one.
    /// </summary>
    public pinet()
        : this(string.Empty, string.Empty)
    {
    }

    /// <summary>
    /// The setter stores the given Uri as it is, with no timecache value added.
    /// </summary>
    public Uri Url { get { return _url; } set { _url = value; } }

    private void ProxyDecode(string proxyURL, out string proxyHost, out int proxyPort)
    {
        Uri u = null;

        try
        {
            if (proxyURL.Length >= 7 && proxyURL.Substring(0, 7).ToLower() == "http://")
                u = new Uri(proxyURL);
            else if (proxyURL.Length > 0)
                u = new Uri("http://" + proxyURL);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        if (u != null)
        {
            proxyHost = u.Host;
            proxyPort = u.Port;
        }
        else
        {
            proxyHost = string.Empty;
            proxyPort = 0;
        }
    }

    /// <summary>
    /// Percent-encodes the UTF-8 bytes of a form value. Only ASCII letters, digits and - _ . ~ are
    /// kept as they are; every other byte becomes %XX in upper-case hex. For example "a b&amp;é"
    /// becomes "a%20b%26%C3%A9", with the space written as %20 rather than '+'. A null value gives
    /// an empty string.
    /// </summary>
    private string UrlEncode(string url)
    {
        StringBuilder builder = new StringBuilder(string.Empty);

        if (url != null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(url);
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] >= (byte)'A' && bytes[i] <= (byte)'Z' ||
                    bytes[i] >= (byte)'a' && bytes[i] <= (byte)'z' ||
                    bytes[i] >= (byte)'0' && bytes[i] <= (byte)'9' ||
                    bytes[i] == (byte)'-' || bytes[i] == (byte)'_' ||
                    bytes[i] == (byte)'.' || bytes[i] == (byte)'~')
                {
                    builder.Append((char)bytes[i]);
                }
                else
                {
                    // The X02 format pads to two hex digits, so byte 0x0A is written as %0A.
                    builder.AppendFormat("%{0:X02}", bytes[i]);
                }
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Carries one asynchronous connect or TLS handshake between the thread that starts it and the
    /// callback that ends it. The callback records success and any error message, then sets the
    /// event the starter waits on.
    /// </summary>
    private class CTCPClientConnect
    {
        readonly System.Object _syncRoot = new System.Object();
        /// <summary>
        /// Holds either a SocketEx.TcpClient or an SslStream; AsyncConnectCallBack tells the two
        /// apart with as-casts to pick the matching End call.
        /// </summary>
        object _socket = null;
        /// <summary>
        /// Created unsignaled and set by the callback whether the operation succeeded or failed.
        /// </summary>
        ManualResetEvent _signalWaitTCPAsyncConnect = null;
        bool _connected = false;
        string _message = string.Empty;

        public CTCPClientConnect(SocketEx.TcpClient socket)
        {
            _socket = socket;
            _signalWaitTCPAsyncConnect = new ManualResetEvent(false);
            _connected = false;
            _message = string.Empty;
        }

        public CTCPClientConnect(System.Net.Security.SslStream socket)
        {
            _socket = socket;
            _signalWaitTCPAsyncConnect = new ManualResetEvent(false);
            _connected = false;
            _message = string.Empty;
        }

        public object Socket { get { return _socket; } }

        public ManualResetEvent SignalWaitTCPAsyncConnect { get { return _signalWaitTCPAsyncConnect; } }

        /// <summary>
        /// Read and written inside a TimedLock scope on _syncRoot, because the callback thread
        /// writes it while the connecting thread reads it after the wait.
        /// </summary>
        public bool Connected
        {
            get { using (TimedLock.Lock(_syncRoot)) { return _connected; } }
            set { using (TimedLock.Lock(_syncRoot)) { _connected = value; } }
        }

        public string Message
        {
            get { using (TimedLock.Lock(_syncRoot)) { return _message; } }
            set { using (TimedLock.Lock(_syncRoot)) { _message = value; } }
        }
    }

    /// <summary>
    /// One pooled socket to a host and port, either direct or through a proxy, together with its
    /// stream and a BinaryWriter made on first use. The static list holds every connection handed
    /// out and not yet dropped. GetCnx marks a connection in use and ReleaseCnx frees it or removes
    /// it. Reads and writes on a socket reused from the pool get one reconnect and retry.
    /// </summary>
    private class CTCPClientCnx
    {
        /// <summary>
        /// Guards _lstCnx and the IsUse flags of its entries inside GetCnx and ReleaseCnx.
        /// </summary>
        static readonly object _syncListCnx = new object();
        static List<CTCPClientCnx> _lstCnx = new List<CTCPClientCnx>();

        string _proxyHost = string.Empty;
        int _proxyPort = 0;
        Uri _url = null;
        /// <summary>
        /// True only with a non-empty proxy host and a positive proxy port; the socket then goes to
        /// the proxy and no TLS is set up.
        /// </summary>
        bool _modeProxy = false;
        /// <summary>
        /// Set from the URL scheme given at construction; it decides whether Connect wraps the
        /// socket in an SslStream.
        /// </summary>
        bool _modeHTTPS = false;
        /// <summary>
        /// True while one HTTPPost owns this connection; GetCnx skips entries that have it set.
        /// </summary>
        bool _isUse = false;

        SocketEx.TcpClient _cli = null;
        /// <summary>
        /// The socket's own stream, or the SslStream over it for direct https; set back to null
        /// whenever a new socket is opened.
        /// </summary>
        Stream _sockStream = null;
        BinaryWriter _streamBinW = null;
        /// <summary>
        /// Armed by Connect when an existing socket is reused, and cleared by the first read or
        /// write, whether it succeeds or fails. This allows at most one reconnect and retry after
        /// each Connect.
        /// </summary>
        bool _reconnectAuto = false;

        /// <summary>
        /// Accepts the server certificate only when SslPolicyErrors is None. A self-signed or
        /// name-mismatched certificate therefore fails the handshake, and Connect returns false.
        /// </summary>
        private static bool ValidServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert,
                                                   System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        { return errors == System.Net.Security.SslPolicyErrors.None; }

		/// <summary>
		/// Proxy mode and https mode are fixed here from the arguments; later changes through
		/// ProxyHost, ProxyPort or Url do not recompute them.
		/// </summary>
		public CTCPClientCnx(Uri url, string proxyHost, int proxyPort)
        {
            _url = url;
            _proxyHost = proxyHost;
            _proxyPort = proxyPort;
            _modeProxy = (_proxyHost != null) && (_proxyHost.Length > 0) && (_proxyPort > 0);
            _modeHTTPS = (url.Scheme.ToLowerInvariant() == "https");

            _reconnectAuto = false;
            _isUse = false;
        }

        public Uri Url { get { return _url; } set { _url = value; } }
        public string ProxyHost { get { return _proxyHost; } set { _proxyHost = value; } }
        public int ProxyPort { get { return _proxyPort; } set { _proxyPort = value; } }

        public bool IsUse { get { return _isUse; } set { _isUse = value; } }
        public bool ModeProxy { get { return _modeProxy; } }

        /// <summary>
        /// Runs when BeginConnect or BeginAuthenticateAsClient completes. An exception from the End
        /// call is kept as the message with Connected set to false. The event is set in both cases,
        /// so a finished operation wakes the waiter at once.
        /// </summary>
        private void AsyncConnectCallBack(IAsyncResult ar)
        {
            CTCPClientConnect cnx = (CTCPClientConnect)ar.AsyncState;
            if (cnx != null)
            {
                try
                {
                    SocketEx.TcpClient srv = cnx.Socket as SocketEx.TcpClient;
                    System.Net.Security.SslStream stm = cnx.Socket as System.Net.Security.SslStream;
                    if (srv != null)
                        srv.EndConnect(ar);
                    if (stm != null)
                        stm.EndAuthenticateAsClient(ar);
                    cnx.Message = string.Empty;
                    cnx.Connected = true;
                }
                catch (Exception e)
                {
                    cnx.Message = e.Message;
                    cnx.Connected = false;
                }

                cnx.SignalWaitTCPAsyncConnect.Set();
            }
        }

        /// <summary>
        /// Returns true with a usable _sockStream, either by keeping a live pooled socket or by
        /// opening a new one. A new socket connects asynchronously to the proxy or to the URL host
        /// with a five-second wait. For direct https it then runs a TLS handshake with the same
        /// wait. A failed or timed-out connect or handshake closes the socket, sets _cli to null,
        /// logs the error and returns false.
        /// </summary>
        public bool Connect()
        {
            bool ret = true;

            // When a pooled socket still reports connected and the server has not closed it (it
            // polls readable with nothing to read), it is reused as is. _reconnectAuto is
            // armed so that the first read or write that throws closes the socket, reconnects, and
            // retries once, because the server may already have dropped an idle keep-alive socket.
            if ((_cli != null) && _cli.Connected && !(_cli.Client.Poll(0, System.Net.Sockets.SelectMode.SelectRead) && _cli.Client.Available == 0))
            {
                _reconnectAuto = true;
            }
            else
            {
                // Clearing the old stream and writer here makes WriteBinary build a new writer
                // over the new socket's stream.
                _reconnectAuto = false;
                _sockStream = null;
                _streamBinW = null;

                if (ret) { try { _cli = new SocketEx.TcpClient(); }catch(Exception e){Debug.LogException(e);} ret = (_cli != null); }
                if (ret)
                {
                    try
                    {
                        // Five seconds each for connect, read and write, both on the SocketEx
                        // client properties and on the socket send and receive timeouts.
                        _cli.ConnectTimeout = new TimeSpan(0, 0, 5);
                        _cli.ReadTimeout = new TimeSpan(0, 0, 5);
                        _cli.WriteTimeout = new TimeSpan(0, 0, 5);
                        _cli.SendTimeout = (int)( new TimeSpan(0, 0, 5).TotalMilliseconds );
                        _cli.ReceiveTimeout = (int)(new TimeSpan(0, 0, 5).TotalMilliseconds);
                        
                        CTCPClientConnect cnx = new CTCPClientConnect(_cli);

                        if ((cnx != null) && (cnx.SignalWaitTCPAsyncConnect != null))
                        {
                            cnx.SignalWaitTCPAsyncConnect.Reset();

                            if (this._modeProxy)
                                _cli.BeginConnect(_proxyHost, _proxyPort, new AsyncCallback(AsyncConnectCallBack), cnx);
                            else
                                _cli.BeginConnect(_url.Host, _url.Port, new AsyncCallback(AsyncConnectCallBack), cnx);

                            // WaitOne returns false when the callback has not set the event within
                            // 5000 ms; the pending connect is then abandoned by closing the
                            // client.
                            bool connectionComplete = cnx.SignalWaitTCPAsyncConnect.WaitOne(5 * 1000);
                            if (connectionComplete)
                            {
                                if (!cnx.Connected)
                                {
                                    try { _cli.Close(); }catch(Exception){}
                                    _cli = null;

                                    Debug.LogError("Error Connect " + cnx.Message);

                                    ret = false;
                                }
                            }
                            else
                            {
                                try { _cli.Close(); }catch(Exception){}
                                _cli = null;

                                Debug.LogError("Connect Timeout");

                                ret = false;
                            }
                        }
                        else
                        {
                            // Without a wait handle the connect blocks instead, and a failure
                            // lands in the catch below.
                            if (this._modeProxy)
                                _cli.Connect(_proxyHost, _proxyPort);
                            else
                                _cli.Connect(_url.Host, _url.Port);
                        }
                    }
                    catch (Exception e)
                    { Debug.Log(e.Message); ret = false; }
                }

                if (ret)
                {
                    try
                    {
                        // TLS is set up only for direct https. Through a proxy the plain socket
                        // stream is used, and the request line carries the full URL instead.
                        if(_modeHTTPS && (!_modeProxy))
                        {
                            // With leaveInnerStreamOpen set to false, disposing the SslStream also
                            // closes the socket stream.
                            var sslStream = new System.Net.Security.SslStream(_cli.GetStream(), false, ValidServerCertificate);
                            sslStream.ReadTimeout = 5 * 1000;
                            sslStream.WriteTimeout = 5 * 1000;

                            if (!sslStream.IsAuthenticated)
                            {
                                CTCPClientConnect cnx = new CTCPClientConnect(sslStream);

                                if ((cnx != null) && (cnx.SignalWaitTCPAsyncConnect != null))
                                {
                                    cnx.SignalWaitTCPAsyncConnect.Reset();

                                    // The URL host is passed as the target name, so the
                                    // certificate must match it for ValidServerCertificate to see
                                    // no errors.
                                    sslStream.BeginAuthenticateAsClient(_url.Host, new AsyncCallback(AsyncConnectCallBack), cnx);

                                    bool connectionComplete = cnx.SignalWaitTCPAsyncConnect.WaitOne(5 * 1000);
                                    if (connectionComplete)
                                    {
                                        if (!cnx.Connected)
                                        {
                                            try { _cli.Close(); }catch(Exception){}
                                            _cli = null;

                                            Debug.LogError("Error Connect " + cnx.Message);

                                            ret = false;
                                        }
                                    }
                                    else
                                    {
                                        try { _cli.Close(); }catch(Exception){}
                                        _cli = null;

                                        Debug.LogError("Connect Timeout");

                                        ret = false;
                                    }
                                }
                                else
                                sslStream.AuthenticateAsClient(_url.Host);
                            }
                            _sockStream = sslStream;
                        }
                        else _sockStream = _cli.GetStream();
                    }
                    catch (Exception e)
                    { Debug.LogException(e); ret = false; }
                }
            }

            return ret;
        }

        /// <summary>
        /// Closes the client only when it still reports connected, then sets _cli to null in every
        /// case. That null makes the next Connect open a fresh socket and makes ReleaseCnx drop
        /// this entry from the pool. Returns false only when Close throws.
        /// </summary>
        public bool Close()
        {
            bool ret = true;

            try { if ((_cli != null) && _cli.Connected) _cli.Close(); }
            catch (Exception e) { Debug.LogException(e); ret = false; }
            _cli = null;

            return ret;
        }

        /// <summary>
        /// Must follow every GetCnx. A connection whose socket was closed leaves the pool; one
        /// still open is marked free, so a later GetCnx for the same host, port and proxy can reuse
        /// it.
        /// </summary>
        public void ReleaseCnx()
        {
            using (TimedLock.Lock(_syncListCnx))
            {
                if (_cli == null)
                    _lstCnx.Remove(this);
                else _isUse = false;
            }
        }

        /// <summary>
        /// Reads one line byte by byte up to '\n', dropping every '\r', and returns it trimmed.
        /// "HTTP/1.1 200 OK\r\n" comes back as "HTTP/1.1 200 OK", and a bare "\r\n" as an empty
        /// string. End of stream, or a stream that cannot read or time out, ends the line early
        /// with whatever was gathered.
        /// </summary>
        public string ReadASCIILine()
        {
            string s = string.Empty;
            bool reconnect = false;
            List<byte> buf = new List<byte>();

            do
            {
                if (reconnect)
                {
                    reconnect = false;
                    this.Close();
                    this.Connect();
                }

                try
                {
                    while (true)
                    {
                        int i = -1;
                        // Reading only from a stream that supports timeouts keeps each ReadByte
                        // bounded by the timeouts set in Connect; otherwise the line ends at once.
                        if (_sockStream.CanRead && _sockStream.CanTimeout)
                            i = _sockStream.ReadByte();
                        else i = -1;
                        if (i == -1)
                            break;

                        if (i == '\n')
                            break;
                        if (i != '\r')
                            buf.Add((byte)i);
                    }

                    // ASCII decoding turns any byte above 127 into '?', which is enough for header
                    // and chunk-size lines.
                    s = Encoding.ASCII.GetString(buf.ToArray()).Trim();
                    // A successful read disarms the retry, since the reused socket has now proved
                    // alive.
                    _reconnectAuto = false;
                }
                catch (Exception)
                {
                    // With no retry armed, the failed read returns null, which fails the post.
                    if (_reconnectAuto)
                    {
                        reconnect = true;
                        _reconnectAuto = false;
                    }
                    else s = null;
                }
            }
            while (reconnect);

            return s;
        }

        /// <summary>
        /// Reads up to count bytes into the start of buf and returns how many arrived, or 0 at the
        /// end of the stream. A reused socket that fails gets one reconnect and a second try.
        /// </summary>
        public int Read(byte[] buf, int count)
        {
            int ret = 0;
            bool reconnect = false;

            do
            {
                if (reconnect)
                {
                    reconnect = false;
                    Close();
                    Connect();
                }

                try
                {
                    ret = _sockStream.Read(buf, 0, count);

                    _reconnectAuto = false;
                }
                catch (Exception)
                {
                    if (_reconnectAuto)
                    {
                        reconnect = true;
                        _reconnectAuto = false;
                    }
                    else
                    {
                        // A return of -1 marks a failed read. The body loops treat it, and 0 (the
                        // end of the stream), as an error.
                        ret = -1;
                    }
                }
            }
            while (reconnect);

            return ret;
        }

        /// <summary>
        /// Writes the whole buffer through a BinaryWriter made on first use over the current
        /// stream. A failure with the retry armed reconnects and writes again. Otherwise the error
        /// is rethrown as a new Exception with the same message, which HTTPPost's catch logs and
        /// turns into a false result.
        /// </summary>
        public void WriteBinary(byte[] buf)
        {
            bool reconnect = false;

            do
            {
                if (reconnect)
                {
                    reconnect = false;
                    this.Close();
                    this.Connect();
                }

                try
                {
                    if (_streamBinW == null)
                        _streamBinW = new BinaryWriter(_sockStream);
                    if (_streamBinW != null)
                    {
                        _streamBinW.Write(buf);
                        _reconnectAuto = false;
                    }
                    else throw new System.Exception("BAD STREAM");
                }
                catch (Exception e)
                {
                    if (_reconnectAuto)
                    {
                        reconnect = true;
                        _reconnectAuto = false;
                    }
                    else
                    {
                        throw new System.Exception(e.Message);
                    }
                }
            }
            while (reconnect);
        }

        /// <summary>
        /// Same as the other overload but writes only the first count bytes, as needed for the
        /// last, partial block of the body.
        /// </summary>
        public void WriteBinary(byte[] buf, int count)
        {
            bool reconnect = false;

            do
            {
                if (reconnect)
                {
                    reconnect = false;
                    this.Close();
                    this.Connect();
                }

                try
                {
                    if (_streamBinW == null)
                        _streamBinW = new BinaryWriter(_sockStream);
                    if (_streamBinW != null)
                    {
                        _streamBinW.Write(buf, 0, count);
                        _reconnectAuto = false;
                    }
                    else throw new System.Exception("BAD STREAM");
                }
                catch (Exception e)
                {
                    if (_reconnectAuto)
                    {
                        reconnect = true;
                        _reconnectAuto = false;
                    }
                    else
                    {
                        throw new System.Exception(e.Message);
                    }
                }
            }
            while (reconnect);
        }

        /// <summary>
        /// Returns null for a null URL or one without a host or a positive port. Otherwise, under
        /// the pool lock, it returns the first free entry whose proxy host, proxy port, URL host
        /// and URL port all match, or adds a new entry. The result is marked in use before the lock
        /// is released, so two callers cannot get the same entry. Only host and port are compared,
        /// not scheme or path.
        /// </summary>
        public static CTCPClientCnx GetCnx(Uri url, string proxyHost, int proxyPort)
        {
            CTCPClientCnx ret = null;

            if ((url == null) || (url.Host == null) || (url.Host.Length <= 0) || (url.Port <= 0))
            { 
                Debug.LogError("BAD URL");
            }
            else
            {
                using (TimedLock.Lock(_syncListCnx))
                {
                    foreach (CTCPClientCnx cnx in _lstCnx)
                    {
                        if ((cnx.ProxyHost == proxyHost) && (cnx.ProxyPort == proxyPort)
                            && (cnx.Url.Host == url.Host) && (cnx.Url.Port == url.Port)
                            && !cnx.IsUse)
                        { ret = cnx; break; }
                    }

                    if (ret == null)
                    {
                        ret = new CTCPClientCnx(url, proxyHost, proxyPort);
                        if (ret != null)
                            _lstCnx.Add(ret);
                    }

                    if (ret != null)
                        ret.IsUse = true;
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Posts fields to this instance's URL through its proxy and returns false on any connect,
    /// write or parse failure. On success, dataStream is either null or a MemoryStream rewound to
    /// position 0. dataEncoding is UTF-8 or ASCII, taken from the response Content-Type. When a
    /// task is given, it receives download progress for Content-Length bodies.
    /// </summary>
    public bool HTTPPost(Dictionary<string, string> fields, out int status, out Stream dataStream, out System.Text.Encoding dataEncoding, pi_user user, string lang, Task task = null)
    {
        return HTTPPost(_url, _proxyHost, _proxyPort, fields, out status, out dataStream, out dataEncoding, user, lang, task);
    }

    /// <summary>
    /// Runs its steps in a fixed order, each only while ret is still true. It takes a pooled
    /// connection, builds the form body, connects, sends the request, parses the status line and
    /// headers, and reads and rewinds the body. Last it releases the connection, closing it first
    /// on failure.
    /// </summary>
    private bool HTTPPost(Uri url, string proxyHost, int proxyPort, Dictionary<string, string> fields, out int status, out Stream dataStream, out System.Text.Encoding dataEncoding, pi_user user, string lang, Task task)
    {
        string sfields = string.Empty;
        bool ret = true;
        CTCPClientCnx cnx = null;

        status = 0;
        dataStream = null;
        // The encoding stays ASCII unless a Content-Type header names charset=UTF-8.
        dataEncoding = Encoding.ASCII;

        if(ret)
        {
            cnx = CTCPClientCnx.GetCnx(url, proxyHost, proxyPort);
            if(cnx == null)
            {
                Debug.LogError("BAD GET CNX");
                ret = false;
            }
        }

        // Only values are encoded; keys are appended as given. A field "q" with value "x y" and a
        // field "n" with value "1" give "q=x%20y&n=1", in the dictionary's enumeration order.
        if (ret && (fields != null))
        {
            foreach (KeyValuePair<string, string> KVP in fields)
            {
                if (sfields.Length > 0)
                    sfields += "&" + KVP.Key + "=" + UrlEncode(KVP.Value);
                else
                    sfields += KVP.Key + "=" + UrlEncode(KVP.Value);
            }
        }

        if (ret)
        {
            // Connect reuses the pooled socket when the server still holds it open, and otherwise
            // opens a new one.
            ret = cnx.Connect();
        }

        if (ret)
        {
            try
            {  
               
                StringBuilder header = new StringBuilder();
                Stream dataStreamSend = null;
                long dataSendLength = 0;
                byte[] buf;

                // With no fields the body is empty, Content-Length is 0 and the send loop below
                // never runs.
                if (sfields.Length > 0)
                {
                    dataStreamSend = new MemoryStream(Encoding.UTF8.GetBytes(sfields));
                    // After encoding, sfields holds only ASCII, so its UTF-8 byte count equals its
                    // length in characters.
                    dataSendLength = dataStreamSend.Length;
                }

                // A proxy needs the absolute URL in the request line. The HTTP/1.0 request lets
                // the proxy close the socket after its reply, which the next Connect detects
                // through its poll and replaces. The direct HTTP/1.1 request leaves the socket
                // open for reuse.
                if (cnx.ModeProxy)
                    header.Append("POST " + url.OriginalString + " HTTP/1.0\r\n"); // not keep-alive
                else
                    header.Append("POST " + url.PathAndQuery + " HTTP/1.1\r\n"); // keep-alive

                string cookies = string.Empty;
                // Cookies are sent only when a user is given, and lang is added only in that case
                // too. With token "abc", an empty session id and lang "en" the header is "Cookie:
                // token=abc; lang=en".
                if (user != null)
                {
                    if (user.Token.Length > 0)
                    {
                        if (cookies.Length > 0)
                            cookies += "; ";
                        cookies += "token=" + user.Token;
                    }
                    if (user.SessID.Length > 0)
                    {
                        if (cookies.Length > 0)
                            cookies += "; ";
                        cookies += "PHPSESSID=" + user.SessID;
                    }

                    if (lang.Length > 0)
                    {
                        if (cookies.Length > 0)
                            cookies += "; ";
                        cookies += "lang=" + lang;
                    }
                }

                header.Append("Host: " + url.Host + "\r\n");
                header.Append("User-Agent: PINet\r\n");
                header.Append("Accept: text/html, */*\r\n");
                header.Append("Accept-Encoding: identity\r\n");
                header.Append("Accept-Language: fr-FR\r\n");
                header.Append("Cache-Control: no-cache\r\n");
                header.Append("Pragma: no-cache\r\n");
                if (cookies.Length > 0)
                    header.Append("Cookie: " + cookies + "\r\n");
                header.Append("Content-Type: application/x-www-form-urlencoded; charset=UTF-8\r\n");
                // dataSendLength is the byte length of the encoded fields; the blank line that
                // follows ends the header block.
                header.Append("Content-Length: " + dataSendLength + "\r\n");
                header.Append("\r\n");
                // The whole header goes out in one write before any body bytes.
                buf = Encoding.ASCII.GetBytes(header.ToString());
                cnx.WriteBinary(buf);

                buf = new byte[512];
                // The body is sent in 512-byte blocks, so 1300 bytes go out as 512, 512 and 276.
                while(dataSendLength > 0)
                {
                    int datasize = dataStreamSend.Read(buf, 0, 512);
                    cnx.WriteBinary(buf, datasize);
                    dataSendLength -= datasize;
                }
            }
            catch (Exception e)
            { Debug.LogException(e); ret = false; }
        }

        if(ret)
        {
            // A null line from a failed read becomes empty text, which fails the status check
            // below.
            string line = cnx.ReadASCIILine();

            string[] reshead = (line ?? string.Empty).Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries); // version status statusText
            // The status is the second space-separated item, so "HTTP/1.1 404 Not Found" gives
            // 404. A non-numeric item leaves status at 0 without failing.
            if (reshead.Length >= 2)
            {
                Int32.TryParse(reshead[1].Trim(), out status);

                int dataSize = 0;
                bool chunked = false;
                while (ret)
                {
                    line = cnx.ReadASCIILine();

                    if (line == null) { ret = false; break; } // read failed
                    if (line.Length <= 0) break; // fin head

                    // Splitting only at the first colon keeps later colons in the value. Empty
                    // parts are dropped, so a header with an empty value gives one part and fails
                    // the request.
                    string[] resheadvalue = line.Split(new char[] { ':' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
                    if (resheadvalue.Length == 2)
                    {
                        if (resheadvalue[0].Trim().Equals("content-length", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A later Content-Length replaces an earlier one; an unparsable value
                            // sets dataSize to 0.
                            Int32.TryParse(resheadvalue[1].Trim(), out dataSize);
                        }
                        else if (resheadvalue[0].Trim().Equals("transfer-encoding", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (resheadvalue[1].Trim().Equals("chunked", StringComparison.InvariantCultureIgnoreCase))
                            {
                                chunked = true;
                            }
                        }
                        else if (resheadvalue[0].Trim().Equals("content-type", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A Content-Type that mentions charset=UTF-8, in any letter case,
                            // switches the body encoding to UTF-8; other charsets leave ASCII.
                            if (resheadvalue[1].IndexOf("charset=UTF-8", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                dataEncoding = Encoding.UTF8;
                        }
                        else if (resheadvalue[0].Trim().Equals("set-cookie", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Every name=value pair in the header is checked, attributes included,
                            // so "token=abc; path=/" sets the token to "abc" and ignores path. The
                            // value "deleted" clears the stored token or session id instead.
                            string[] carray = resheadvalue[1].Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries); // name=value; name=value
                            foreach(string v in carray)
                            {
                                string[] cv = v.Split(new char[] { '=' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
                                if(cv.Length == 2)
                                {
                                    if (cv[0].Trim().Equals("token", StringComparison.InvariantCultureIgnoreCase) && (user != null))
                                    {
                                        if (cv[1].Trim().Equals("deleted", StringComparison.InvariantCultureIgnoreCase))
                                            user.Token = string.Empty;
                                        else
                                            user.Token = cv[1].Trim();
                                    }

                                    if (cv[0].Trim().Equals("PHPSESSID", StringComparison.InvariantCultureIgnoreCase) && (user != null))
                                    {
                                        if (cv[1].Trim().Equals("deleted", StringComparison.InvariantCultureIgnoreCase))
                                            user.SessID = string.Empty;
                                        else
                                            user.SessID = cv[1].Trim();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("BAD Read Head Line (line:" + line + ")");
                        ret = false;
                    }
                }

                if (ret)
                {
                    // With neither a positive Content-Length nor chunked encoding, no body is read
                    // and dataStream stays null.
                    if ((dataSize > 0) || chunked)
                    {
                        while (ret)
                        {
                            // Each pass reads one chunk: a hex size line, that many bytes, then
                            // the line that ends the chunk.
                            if(chunked)
                            {
                                int datachunksize = 0;

                                line = cnx.ReadASCIILine();
                                // The size line is parsed as plain hex, so "1a" gives 26 bytes. A
                                // chunk extension after a semicolon, or a null line from a failed
                                // read, fails the parse and the request.
                                if (Int32.TryParse(line, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out datachunksize))
                                {
                                    if (datachunksize >= 0)
                                    {
                                        // The MemoryStream is made on the first chunk, so a body
                                        // holding only the final zero-size chunk still gives an
                                        // empty stream rather than null.
                                        if (dataStream == null)
                                        {
                                            try { dataStream = new MemoryStream(); }catch(Exception e){Debug.LogException(e);ret=false;}
                                        }

                                        if (ret && (dataStream != null))
                                        {
                                            try
                                            {
                                                byte[] buf = new byte[512];
                                                int remaining = datachunksize;

                                                while (remaining > 0)
                                                {
                                                    int length = 512;
                                                    if (length > remaining)
                                                        length = remaining;
                                                    // Each read asks for at most 512 bytes and at most
                                                    // what is left of the chunk, so a 1300-byte chunk
                                                    // needs at least three reads.
                                                    int readdata = cnx.Read(buf, length);
                                                    if (readdata > 0)
                                                    {
                                                        dataStream.Write(buf, 0, readdata);
                                                        remaining -= readdata;
                                                    }
                                                    else
                                                    {
                                                        Debug.LogError("BAD Read for data");
                                                        ret = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            { Debug.LogException(e); ret = false; }
                                        }
                                        else
                                        {
                                            Debug.LogError("Error alloc memory for data");
                                            ret = false;
                                        }
                                    }

                                    if (ret)
                                    {
                                        // This reads the empty line after the chunk data. After
                                        // the zero-size chunk it is the last line, and the loop
                                        // ends.
                                        line = cnx.ReadASCIILine();
                                        if (datachunksize <= 0) break;
                                    }
                                }
                                else
                                {
                                    Debug.LogError("BAD Read Size Chunk Line (line:" + line + ")");
                                    ret = false;
                                }
                            }
                            else
                            {
                                if (dataSize > 0)
                                {
                                    if (dataStream == null)
                                    {
                                        try { dataStream = new MemoryStream(); }catch(Exception e){Debug.LogException(e);ret=false;}
                                    }

                                    if (ret && (dataStream != null))
                                    {
                                        try
                                        {
                                            byte[] buf = new byte[512];
                                            int remaining = dataSize;

                                            while (remaining > 0)
                                            {
                                                // Progress is the percentage already received before
                                                // this read: with dataSize 2048 and 1024 bytes in,
                                                // it is 50. The 100L keeps the product in long for
                                                // large bodies.
                                                if(task != null)
                                                    task.Progress = ((dataSize - remaining) * 100L) / dataSize;

                                                int length = 512;
                                                if (length > remaining)
                                                    length = remaining;
                                                int readdata = cnx.Read(buf, length);
                                                if (readdata > 0)
                                                {
                                                    dataStream.Write(buf, 0, readdata);
                                                    remaining -= readdata;
                                                }
                                                else
                                                {
                                                    Debug.LogError("BAD Read for data");
                                                    ret = false;
                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        { Debug.LogException(e); ret = false; }
                                    }
                                    else
                                    {
                                        Debug.LogError("Error alloc memory for data");
                                        ret = false;
                                    }
                                    // A Content-Length body is read in a single pass, so the outer
                                    // loop ends here whether or not the read worked.
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("BAD Read Status (line:" + line + ")");
                ret = false;
            }
        }

        // Rewinding lets the caller read the body from its first byte.
        if (ret && (dataStream != null))
        {
            try
            {
                dataStream.Flush();
                dataStream.Position = 0;
            }
            catch (Exception e)
            { Debug.LogException(e); ret = false; }
        }

        // Closing on failure sets the socket to null, so ReleaseCnx drops the entry rather than
        // returning that socket to the pool. cnx is null only when GetCnx rejected the URL.
        if (cnx != null)
        {
            if (!ret)
                cnx.Close();
            cnx.ReleaseCnx();
        }

        return ret;
    }
}
