#!/usr/bin/env python3
"""Stand-in for the outside servers that EvbeNix talks to, none of which is to be had here, on
127.0.0.1 (port 8871, or the first argument): the web-chat service's endpoints that
WechatWebService calls, with a user and a small contact list of its own, and for any other path a
file from this folder, so that it also stands in for the update server that Downloadandupdate
names, reached through the http_proxy setting."""
import hashlib, http.server, json, os, secrets, struct, sys, time, zlib
from urllib.parse import urlparse, parse_qs

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8871
HERE = os.path.dirname(os.path.abspath(__file__))
BASE = "http://127.0.0.1:%d/cgi-bin/mmwebwx-bin" % PORT
USER = {"UserName": "@standin", "NickName": "Stand-in User", "HeadImgUrl": "/cgi-bin/mmwebwx-bin/webwxgeticon?username=@standin"}
CONTACTS = [{"UserName": "@alice", "NickName": "Alice", "RemarkName": "Ali"},
            {"UserName": "@bob", "NickName": "Bob", "RemarkName": ""}]
uuids, tickets, sessions = set(), {}, {}


def qr_png(uuid):
    """A 25x25 pattern of the uuid's hash, 8 pixels a module, as a grey PNG."""
    bits = bin(int(hashlib.sha256(uuid.encode()).hexdigest() * 3, 16))[2:]
    rows = [bytes(0 if bits[(y * 25 + x) % len(bits)] == "1" else 255 for x in range(25) for _ in range(8))
            for y in range(25)]
    raw = b"".join(b"\0" + row for row in rows for _ in range(8))
    chunk = lambda kind, data: struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 200, 200, 8, 0, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, body, kind="text/plain", status=200, cookies=()):
        body = body if isinstance(body, bytes) else body.encode()
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        for cookie in cookies:
            self.send_header("Set-Cookie", cookie)
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass

    def session(self, skey, pass_ticket, sid=None, uin=None):
        s = sessions.get(skey)
        if s and s["pass_ticket"] == pass_ticket and sid in (None, s["wxsid"]) and uin in (None, s["wxuin"]):
            return s

    def do_GET(self):
        self.route(None)

    def do_POST(self):
        self.route(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())

    def route(self, body):
        url = urlparse(self.path)
        path, q = url.path, {k: v[0] for k, v in parse_qs(url.query).items()}
        name = path.rsplit("/", 1)[-1]
        if path == "/jslogin":
            uuid = secrets.token_hex(6)
            uuids.add(uuid)
            return self.answer('window.QRLogin.code = 200; window.QRLogin.uuid = "%s";' % uuid)
        if path.startswith("/qrcode/") and name in uuids:
            return self.answer(qr_png(name), "image/png")
        if path == "/cgi-bin/mmwebwx-bin/login":
            if q.get("uuid") not in uuids:
                return self.answer("window.code=400;")
            ticket = secrets.token_hex(8)
            tickets[ticket] = q["uuid"]
            return self.answer('window.code=200;\nwindow.redirect_uri="%s/webwxnewloginpage?ticket=%s&uuid=%s&lang=zh_CN&scan=%d";'
                               % (BASE, ticket, q["uuid"], time.time()))
        if name == "webwxnewloginpage" and tickets.pop(q.get("ticket"), None):
            s = {"skey": "@crypt_" + secrets.token_hex(8), "wxsid": secrets.token_hex(8),
                 "wxuin": str(secrets.randbelow(9 * 10 ** 9) + 10 ** 9), "pass_ticket": secrets.token_hex(12)}
            sessions[s["skey"]] = s
            return self.answer("<error><ret>0</ret><message></message>" + "".join("<%s>%s</%s>" % (k, v, k) for k, v in s.items())
                               + "<isgrayscale>1</isgrayscale></error>", "text/xml",
                               cookies=["wxsid=%s; Path=/" % s["wxsid"], "wxuin=%s; Path=/" % s["wxuin"]])
        if name in ("webwxinit", "webwxsendmsg") and body:
            data = json.loads(body)
            request = data["BaseRequest"]
            s = self.session(request["Skey"], q.get("pass_ticket"), request["Sid"], request["Uin"])
            if not s:
                return self.reply(1101, "session expired")
            if name == "webwxinit":
                return self.reply(0, "", User=USER, ContactList=[], SyncKey={"Count": 2, "List": [
                    {"Key": 1, "Val": int(time.time())}, {"Key": 2, "Val": int(time.time()) + 1}]})
            msg = data["Msg"]
            if msg["ToUserName"] not in [c["UserName"] for c in CONTACTS]:
                return self.reply(1204, "no such user: " + msg["ToUserName"])
            print("webwxsendmsg %s -> %s: %s" % (msg["FromUserName"], msg["ToUserName"], msg["Content"]), flush=True)
            return self.reply(0, "", MsgID=secrets.token_hex(8), LocalID=msg["LocalID"])
        if name == "webwxgetcontact":
            if not self.session(q.get("skey"), q.get("pass_ticket")):
                return self.reply(1101, "session expired")
            return self.reply(0, "", MemberCount=len(CONTACTS), MemberList=CONTACTS)
        if name == "webwxlogout":
            s = sessions.pop(q.get("skey"), None)
            print("webwxlogout", s and s["wxuin"], flush=True)
            return self.answer("")
        file = os.path.normpath(os.path.join(HERE, path.lstrip("/")))
        if file.startswith(HERE + os.sep) and os.path.isfile(file):
            with open(file, "rb") as f:
                return self.answer(f.read(), "application/octet-stream")
        self.answer("not found", status=404)

    def reply(self, ret, message, **fields):
        self.answer(json.dumps(dict(BaseResponse={"Ret": ret, "ErrMsg": message}, **fields)), "application/json")


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
