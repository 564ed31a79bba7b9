/*
 * Plain mutable holder for one login session: every member is a public auto-property with no
 * validation or logic, so callers may set fields in any order, and nothing keeps related values
 * consistent with each other.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;


namespace WeChat
{
    /// <summary>
    /// Has no access modifier, so the class is internal to its assembly. With no constructor,
    /// strings, dictionaries, the cookie container and the form start as null and the integers as 0
    /// until assigned.
    /// </summary>
    class WeChatWebInfo
    {
        public string Name
        {
            get;
            set;
        }

        public string uuid
        {
            get;
            set;
        }

        public int tip
        {
            get;
            set;
        }

        public string base_url
        {
            get;
            set;
        }

        public string redirect_url
        {
            get;
            set;
        }

        public string skey
        {
            get;
            set;
        }

        public string wxsid
        {
            get;
            set;
        }

        public string wxuin
        {
            get;
            set;
        }

        public string pass_ticket
        {
            get;
            set;
        }

        public string deviceId
        {
            get;
            set;
        }

        public string wxsynckey
        {
            get;
            set;
        }


        /// <summary>
        /// The dictionary getters return the stored reference itself, so a change made through one
        /// reader is seen by every other.
        /// </summary>
        public Dictionary<string, object> self
        {
            get;
            set;
        }

        public Dictionary<string, object> wxuser
        {
            get;
            set;
        }

        public Dictionary<string, object> synckey
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null until a caller assigns one, and the same instance is then shared by every
        /// reader.
        /// </summary>
        public CookieContainer cookieContainer
        {
            get;
            set;
        }

        public Form form
        {
            get;
            set;
        }


        /// <summary>
        /// The four image integers are independent and start at 0, and nothing checks that width or
        /// height is positive.
        /// </summary>
        public int qrcode_img_x
        {
            get;
            set;
        }


        public int qrcode_img_y
        {
            get;
            set;
        }


        public int qrcode_img_h
        {
            get;
            set;
        }


        public int qrcode_img_w
        {
            get;
            set;
        }


        public string return_webbrowser_name
        {
            get;
            set;
        }


        public string return_fun
        {
            get;
            set;
        }

        public string FromUserName
        {
            get;
            set;
        }

        public string user_avatar
        {
            get;
            set;
        }

    }
}
