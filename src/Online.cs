/*
 * Talks to an HTTP server under the '/on' path on behalf of one user: it registers and activates
 * the account, uploads the friends list and a picture, sends state and activity, and receives
 * other users' updates. The set_ methods must run before any request, because every URL is built
 * from server and most requests carry user and pass as credentials. Updates come either from one
 * get_updates call or from a long poll. In the long poll, send_poll starts the request,
 * poll_finish stores its text, and get_poll, called again and again, hands each line to
 * get_update_one, which passes '* u' lines to the callback from set_callback. The static
 * need_activate flag is shared by every instance: replies containing 401 raise it, and other
 * outcomes of send_friends, do_activate and get_update_one may clear it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Windows.Forms;
namespace zalrador
{
    class Online
    {

        /// <summary>
        /// Gets one user's update: time is the server's t value plus serveroffset, pic is parsed
        /// with stat.atoi, and the other fields are the raw parameter strings.
        /// </summary>
        public delegate void cbtype(int time, string email, string devname, int pic, string state, string activity, string mid);
        /// <summary>
        /// Gets one who_friends reply line as its raw e, result and pic parameter strings.
        /// </summary>
        public delegate void cbtype_who(string email, string ret, string pic);
        /// <summary>
        /// Session id sent with each poll; get_updates resets it to 0, and a '+MORE' line replaces
        /// it with that line's sid parameter.
        /// </summary>
        int sid;
        /// <summary>
        /// Static, so one flag serves every instance and the static accessors below.
        /// </summary>
        static bool need_activate = false;

        /// <summary>
        /// Local time minus server time, taken from the latest '+MORE' line and added to each
        /// update's time. It is static, so offset() on any instance returns the same value.
        /// </summary>
        static int serveroffset;
        /// <summary>
        /// Lets the token hint be logged only once per process, while every 401 still raises
        /// need_activate.
        /// </summary>
        static bool done401 = false;
        string user;
        string pass;
        string devname;
        string client;
        string server;
        /// <summary>
        /// Local time the current poll was sent; get_poll measures its six-minute limit from here.
        /// </summary>
        int poll_time;
        /// <summary>
        /// Static, so the process-wide certificate callback is installed by the first set_userpass
        /// call of any instance.
        /// </summary>
        static bool done_setup = false;
        /// <summary>
        /// These fields describe the single poll in flight. pollrequest identifies it, poll_output
        /// holds its body or an '-ERR' text, poll_done tells get_poll there is a result, and
        /// poll_pending stops send_poll from starting a second poll.
        /// </summary>
        HttpWebRequest pollrequest;
        HttpWebResponse pollresponse;
        string poll_output;
        bool poll_done;
        bool poll_pending;
        cbtype cbdel;
        cbtype_who cbdel_who;

        public static bool is_need_activate()
        {
            return need_activate;
        }
        public static void set_need_activate()
        {
            need_activate = true;
        }
        /// <summary>
        /// Instance accessor for the static serveroffset.
        /// </summary>
        public int offset()
        {
            return serveroffset;
        }
        /// <summary>
        /// Always returns true; the credentials are used by every later request except register and
        /// activate.
        /// </summary>
        public bool set_userpass(string xuser, string xpass)
        {
            user = xuser;
            pass = xpass;
            if (!done_setup)
            {
                // This callback covers every HTTPS request in the process, not only this class's.
                // A server certificate is accepted only when there are no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
                done_setup = true;
            }
            return true;
        }
        /// <summary>
        /// Fetches the body at the configured version_url without credentials, or returns an empty
        /// string when anything throws.
        /// </summary>
        public static string get_version()
        {
            string uri = Properties.Settings.Default.version_url;
            WebRequest webrequest = WebRequest.Create(uri);
            try
            {
                WebResponse response = webrequest.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                string results = reader.ReadToEnd();
                response.Close();
   
                return results;
            }
            catch (Exception e)
            {
                stat.imsg("Could not get version file {0}", e.ToString());
                return "";
            }
        }

        

        static public string get_picture_name(string user)
        {

            user = stat.washalpha(user);
            // Lowering the case makes names that differ only in case share one path.
            user = user.ToLower();
            string s = string.Format("face\\image_{0}.jpg", user);
            s = stat.app(s);
            return s;
        }
        /// <summary>
        /// Uses the same name cleaning as get_picture_name, but builds a .txt path under noface.
        /// </summary>
        static public string get_picture_noface(string user)
        {
            user = stat.washalpha(user);
            user = user.ToLower();
            string s = string.Format("noface\\image_{0}.txt", user);
            s = stat.app(s);
            return s;
        }
        /// <summary>
        /// Unlike the two methods above, this one uses the name exactly as given, without washing
        /// or lowering; get_picture saves downloads to this path.
        /// </summary>
        static public string get_picture_name_new(string user)
        {
            string s = string.Format("face\\image_new_{0}.jpg", user);
            s = stat.app(s);
            return s;
        }

        /// <summary>
        /// Requests the user's image with the getimage command, decodes it as an image and saves it
        /// again as JPEG at the get_picture_name_new path. Returns false if the request, the
        /// decoding or the save throws.
        /// </summary>
        public bool get_picture(string usertoget)
        {
            string fname = get_picture_name_new(usertoget);
            stat.imsg("get_picture for user {0} {1}", usertoget, fname);
         
            string url = string.Format("{0}/on?cmd=getimage&user={1}", server, stat.url_encode(usertoget));
            stat.imsg("get_picture: request {0} {1} {2}", url, usertoget, user);

            WebRequest request = WebRequest.Create(url);
            NetworkCredential networkCredential = new NetworkCredential(user, pass);
            request.Credentials = networkCredential;

            try
            {
                stat.imsg("get_picture for user {0} sending request {1}", usertoget, url);
                using (WebResponse response = request.GetResponse())
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(response.GetResponseStream()))
                {
                    image.Save(fname, System.Drawing.Imaging.ImageFormat.Jpeg);
                    stat.imsg("Image was successfully fetched and saved {0} x={1} y={2}", fname, image.Width, image.Height);
                }
                return true;
            }
            catch (Exception e)
            {

                stat.imsg("Image was not found {0}", e.ToString());

            }
            return false;
        }
        public bool send_picture(string fname)
        {

            string url = string.Format("{0}/on", server);

            // The file is read before the try, so a missing or unreadable file throws out of this
            // method instead of returning false.
            FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);
            byte[] content = new byte[fs.Length];
            fs.Read(content, 0, content.Length);
            fs.Close();

            Dictionary<string, object> form = new Dictionary<string, object>();
            form.Add("cmd", "setimage");
            form.Add("attach", content);


            try
            {
                string xfn = "Someone";
                HttpWebResponse response = WebHelpers.MultipartFormDataPost(url, xfn, form, user, pass);
                StreamReader reader = new StreamReader(response.GetResponseStream());
                string s = reader.ReadToEnd();
                response.Close();
                stat.imsg("image post response {0}", s);
                // True once any reply is read; its text is only logged and is not checked.
                return true;
            }
            catch (Exception e)
            {
                stat.imsg("image post failed to connect {0}", e.ToString());
            }

            return false;
        }

        public void set_devname(string x)
        {
            devname = x;
        }
        public void set_server(string x)
        {
            server = x;
        }

        public void set_client(string x)
        {
            client = x;
        }
        public void set_callback(cbtype x)
        {
            cbdel = x;
        }


        /// <summary>
        /// Tells the server which friends to share state with, one 'email|flags z' line each, where
        /// t marks istell and g marks isget. For example, a friend with both set gives 'email|tgz'.
        /// Mode 'both' or 'everyone' sends every friend and any other mode sends only favourites.
        /// 'everyone' also adds the wildcard line '*@*|tz'.
        /// </summary>
        public bool send_friends(List<Friend> friends, string mode)
        {
            string url = string.Format("{0}/on", server);
            stat.imsg("send_Friends... mode {0}", mode);

            StringBuilder sb = new StringBuilder();
            foreach (Friend f in friends)
            {
                // Breaks before any line is added, and the wildcard test below also fails for
                // 'nobody', so an empty friends field is sent.
                if (mode == "nobody")
                    break;
                if (f.isfavourite() || mode == "both" || mode == "everyone")
                {
                    sb.AppendFormat("{0}|{1}{2}z\r\n", f.email, f.istell ? "t" : "", f.isget ? "g" : "");
                    stat.imsg("sendfriend: {0}|{1}{2}z flags {3}\r\n", f.email, f.istell ? "t" : "", f.isget ? "g" : "", f.flags);
                }
            }
            if (mode == "everyone")
            {
                sb.AppendFormat("{0}|{1}{2}z\r\n", "*@*", "t", "");
                stat.imsg("sendfriend: wild card (everyone)");
            }

            try
            {
                stat.imsg("Sending request with user {0}", user);
                WebPostRequest r = new WebPostRequest(url, user, pass);


                r.Add("cmd", "setfriends");
                r.Add("friends", sb.ToString());
                string response = r.GetResponse();
                stat.imsg("RESPONSE: {0}", response);

                // A reply starting with '-ERR' fails the call, and it raises need_activate only if
                // it also contains 401; otherwise the flag is left as it was. Any other reply
                // clears the flag.
                if (response.StartsWith("-ERR"))
                {
                    if (response.Contains("401"))
                    {
                        need_activate = true;
                    }
                    return false;
                }
                else
                    need_activate = false;

            }
            catch (Exception e)
            {
                // A thrown request returns false and leaves need_activate unchanged.
                stat.imsg("Send Friends failed {0}", e.ToString());
                return false;
            }
            return true;
        }

        public void set_callback_who(cbtype_who x)
        {
            cbdel_who = x;
        }
        /// <summary>
        /// This sets the shared cbdel_who to whodel, and cbdel_who then stays set after the call. Only
        /// favourites are asked about. Each reply line "* u" calls whodel with the email, result
        /// and picture fields.
        /// </summary>
        public bool who_friends(List<Friend> friends, cbtype_who whodel)
        {
            cbdel_who = whodel;
            string url = string.Format("{0}/on", server);
            stat.imsg("send_Friends...");

            StringBuilder sb = new StringBuilder();
            foreach (Friend f in friends)
            {
                if (f.isfavourite())
                {
                    // Uses the same line format as send_friends, but only favourites are listed
                    // here, whatever the mode.
                    sb.AppendFormat("{0}|{1}{2}z\r\n", f.email, f.istell ? "t" : "", f.isget ? "g" : "");
                    stat.imsg("whofriend: {0}|{1}{2}z flags {3}\r\n", f.email, f.istell ? "t" : "", f.isget ? "g" : "", f.flags);
                }
            }

            try
            {
                WebPostRequest r = new WebPostRequest(url, user, pass);
                r.Add("cmd", "whofriends");
                r.Add("friends", sb.ToString());
                string response = r.GetResponse();
                stat.imsg("RESPONSE: {0}", response);

                // get_who_one ignores every line except '* u' lines. The result is true whatever
                // the lines say, and false only when the request throws.
                string[] lines = response.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                for (int i = 0; i < lines.Count(); i++)
                    get_who_one(lines[i]);
                return true;
            }
            catch (Exception e)
            {
                stat.imsg("Send Friends failed {0}", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends the register command for the current user and returns the raw reply through
        /// result. The return value is true whatever the reply says, and exceptions from the
        /// request are not caught here.
        /// </summary>
        public bool do_register(out string result)
        {
            // No credentials are sent, because the account does not exist yet at this point.
            string url = string.Format("{0}/on?cmd=register&user={1}", server, stat.url_encode(user));
            stat.imsg("REGISTER  {0}", url);

            WebGetRequest r = new WebGetRequest(url, "", "");
            string response = r.GetResponse();
            stat.imsg("GET_UPDATES RESPONSE: {0}", response);
            result = response;
            return true;
        }
        /// <summary>
        /// Sends the activate command with etoken and returns the raw reply. The reply's pass
        /// parameter becomes ptoken: a non-empty one clears need_activate, and an empty one leaves
        /// the flag as it was.
        /// </summary>
        public bool do_activate(string etoken, out string result, out string ptoken)
        {
            string url = string.Format("{0}/on?cmd=activate&user={1}&token={2}", server, stat.url_encode(user), etoken);
            stat.imsg("activate send...  {0}", url);

            WebGetRequest r = new WebGetRequest(url, "", "");
            string response = r.GetResponse();
            stat.imsg("do_activate response {0}", response);
            result = response;
            ptoken = stat.get_param(response, "pass");
            if (ptoken.Length > 0)
                need_activate = false;
            stat.imsg("ptoken length {0}", ptoken.Length);
            return true;
        }


        /// <summary>
        /// Fetches the full state starting from sid 0 and feeds each reply line to get_update_one,
        /// which may set the sid for the next send_poll from a '+MORE' line.
        /// </summary>
        public bool get_updates()
        {
            sid = 0;
            string url = string.Format("{0}/on?cmd=updates&sid={1}", server, sid);
            stat.imsg("GET_UPDATES  {0}", url);

            WebGetRequest r = new WebGetRequest(url, user, pass);
            string response = r.GetResponse();
            stat.imsg("GET_UPDATES RESPONSE: {0}", response);

            string[] lines = response.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Count(); i++)
                get_update_one(lines[i]);


            return true;
        }
        /// <summary>
        /// Thin wrapper so the line parsers can call stat.get_param on the split words.
        /// </summary>
        public string get_param(string[] w, string x)
        {
            return stat.get_param(w, x);
        }
        /// <summary>
        /// Splits on spaces, CR, LF and square brackets, and dispatches on the first word. Lines
        /// are handled in order, so a '+MORE' line sets serveroffset for the '* u' lines after it.
        /// For example, a local time of 1000 and a server time of 990 give an offset of 10, so
        /// t=995 reaches cbdel as 1005.
        /// </summary>
        public bool get_update_one(string line)
        {
            char[] sepChars = { '\r', '\n', ' ', '[', ']' };
            string[] w = line.Split(sepChars);
            stat.imsg("GotState: {0}", line);
            if (w[0] == "+MORE")
            {
                sid = stat.atoi(get_param(w, "sid"));
                serveroffset = stat.time() - stat.atoi(get_param(w, "time"));
            }
            if (w[0] == "+OK")
                return true;
            if (w[0] == "*")
            {
                if (w[1] == "u")
                {
                    stat.imsg("State of user {0}", get_param(w, "s"));
                    // cbdel must already be set through set_callback, because every '* u' line
                    // calls it.
                    cbdel(stat.atoi(get_param(w, "t")) + serveroffset, get_param(w, "e"), get_param(w, "devname"), stat.atoi(get_param(w, "pic")),
                        get_param(w, "s"), get_param(w, "act"), get_param(w, "mid"));
                }
            }
            // Every '-ERR' line is logged as an error. One containing 401 raises need_activate,
            // and any other '-ERR' clears it.
            if (w[0] == "-ERR")
            {
                stat.emsg( "online: failed: {0}", line);
                if (line.Contains("401"))
                {
                    if (!done401)
                        stat.imsg("Online server token is probably not set or is wrong");
                    done401 = true;
                    need_activate = true;
                }
                else
                    need_activate = false;
            }
            return true;
        }
        /// <summary>
        /// Mirrors get_update_one for who replies, but handles no '+MORE' or '-ERR' lines; those
        /// are only logged. cbdel_who must be set before this runs.
        /// </summary>
        public bool get_who_one(string line)
        {
            char[] sepChars = { '\r', '\n', ' ', '[', ']' };
            string[] w = line.Split(sepChars);
            stat.imsg("Gotwho: {0}", line);
            if (w[0] == "+OK")
                return true;
            if (w[0] == "*")
            {
                if (w[1] == "u")
                {
                    cbdel_who(get_param(w, "e"), get_param(w, "result"), get_param(w, "pic"));
                }
            }

            return true;
        }
  

        /// <summary>
        /// Starts an asynchronous long poll for updates after sid and returns at once. While a poll
        /// is pending it returns true without sending, so repeated calls never put two polls out.
        /// </summary>
        public bool send_poll()
        {
            if (poll_pending)
                return true;
            poll_done = false;
            poll_pending = true;
            string url = string.Format("{0}/on?cmd=poll&sid={1}", server, sid);
            stat.imsg("send_poll:  {0}", url);

            pollrequest = (HttpWebRequest)WebRequest.Create(url);
            stat.imsg("Sending poll request with user {0}", user);
            NetworkCredential myNetworkCredential = new NetworkCredential(user, pass);
            pollrequest.Timeout = 300000;
            // get_poll aborts the request once more than 360 seconds pass from this moment without
            // a result.
            poll_time = stat.time();
            pollrequest.Credentials = myNetworkCredential;
            try
            {
                // poll_finish runs later on a thread-pool thread with this request as its state;
                // this call only starts the request.
                pollrequest.BeginGetResponse(new AsyncCallback(poll_finish), pollrequest);
            }
            catch (Exception e)
            {
                // A failure to start is stored like a finished poll carrying an '-ERR' text, so
                // the next get_poll returns it through reason.
                stat.imsg("Poll failed for some reason {0}", e.ToString());
                poll_done = true;
                poll_pending = false;
                poll_output = "-ERR Failed during poll " + e.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The request comes with the result: once a poll is aborted, send_poll may already have
        /// sent the next one, and the old poll's end must not answer for it.
        /// </summary>
        private void poll_finish(IAsyncResult result)
        {
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result))
                {
                    Stream streamResponse = response.GetResponseStream();
                    StreamReader streamReader = new StreamReader(streamResponse);
                    string output = streamReader.ReadToEnd();
                    // The body is read in full before this check, so a superseded request's reply
                    // is drained and then dropped without touching the newer poll's fields.
                    if (request != pollrequest) return;
                    poll_output = output;
                }
                poll_done = true;
                poll_pending = false;
            }
            catch (Exception e)
            {
                if (request != pollrequest) return;
                poll_output = "-ERR Failed during poll2 " + e.ToString();
                poll_done = true;
                poll_pending = false;
            }
        }
        /// <summary>
        /// Clears poll_pending so send_poll can start a new poll at once. Until send_poll replaces
        /// pollrequest, the aborted request's poll_finish can still store an '-ERR' text and set
        /// poll_done.
        /// </summary>
        public bool abort_poll()
        {
            stat.imsg("poll: Abort poll");
            try
            {
                pollrequest.Abort();
            }
            catch (Exception e)
            {
                stat.imsg("ABort failed? {0}", e.ToString());
            }
            poll_pending = false;
            return true;
        }
        /// <summary>
        /// Returns false while the poll is out and no older than six minutes. Otherwise it returns
        /// true, in one of three cases: a timeout abort (worked false, reason empty), an '-ERR'
        /// result (worked false, reason holds the text), or a good result whose lines go through
        /// get_update_one (worked true). For example, a poll sent at 1000 and checked at 1361 is
        /// 361 seconds old, which is over 360, so it is aborted.
        /// </summary>
        public bool get_poll(out bool worked, out string reason)
        {
            worked = false;
            reason = "";
            if (!poll_done)
            {
                if (stat.time() - poll_time > 6 * 60)
                {
                    stat.imsg("poll: Abort as no response for six minutes");
                    try
                    {
                        pollrequest.Abort();
                    }
                    catch (Exception e)
                    {
                        stat.imsg("ABort failed? {0}", e.ToString());
                    }
                    worked = false;
                    poll_pending = false;
                    return true;
                }
                return false;
            }

            // Clearing poll_done here makes each finished result handled only once; the next poll
            // starts only when send_poll is called again.
            poll_done = false;
            string[] lines = poll_output.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            if (poll_output.StartsWith("-ERR"))
            {
                stat.imsg("get_poll: bad response {0}", poll_output);
                reason = poll_output;
                return true;
            }
            else
            {
                worked = true;
                stat.imsg("get_poll: Got {0} lines", lines.Count());
                for (int i = 0; i < lines.Count(); i++)
                {
                    get_update_one(lines[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true without sending when devname or xstate is null. Otherwise it sends the
        /// encoded state and device name with idle=0 and stat.Version(), and returns false only if
        /// the reply lacks '+OK'.
        /// </summary>
        public bool send_state(string xstate)
        {
            if (devname == null)
                return true;
            if (xstate == null)
                return true;
            stat.imsg("send_state: fn {0} user={1}", xstate, user);
            string url = string.Format("{0}/on?cmd=set&state={1}&devname={2}&idle=0&ver={3}", server, stat.url_encode(xstate), stat.url_encode(devname), stat.Version());
            stat.imsg("Sent state {0}", url);

            WebGetRequest r = new WebGetRequest(url, user, pass);
            string s = r.GetResponse();
            stat.imsg("send_state: SEND_STATE Result: {0}", s);
            if (!s.Contains("+OK"))
                return false;
            return true;
        }
        
        /// <summary>
        /// Sends nothing when the activity or recipient is null. Otherwise the reply is only
        /// logged, and true is returned whenever no exception escapes.
        /// </summary>
        public bool send_activity(string xactivity, string to, string mid)
        {
            if (xactivity == null)
                return true;
            if (to == null)
                return true;
            stat.imsg("SEND_activity: {0} to user {1}", xactivity, to);

            string url = string.Format("{0}/on?cmd=setact&activity={1}&to={2}&mid={3}", server, stat.url_encode(xactivity), stat.url_encode(to), stat.url_encode(mid));
            stat.imsg("Sent setact {0}", url);

            WebGetRequest r = new WebGetRequest(url, user, pass);
            stat.imsg("SEND_ACT activity: Result: {0}", r.GetResponse());
            return true;
        }

   
        /// <summary>
        /// Sends the askfriend command with 'to' as the friend parameter, or nothing when 'to' is
        /// null. The reply is logged but not checked.
        /// </summary>
        public bool ask_friend(string to)
        {
            if (to == null)
                return true;
            stat.imsg("SEND_askfriend: {0} ", to);

            string url = string.Format("{0}/on?cmd=askfriend&friend={1}", server, stat.url_encode(to));
            stat.imsg("Sent  {0}", url);

            WebGetRequest r = new WebGetRequest(url, user, pass);

            stat.imsg("SEND_askfriend: Result: {0}", r.GetResponse());
            return true;
        }

    }

}
