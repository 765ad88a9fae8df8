#!/usr/bin/env python3
# Stand-in for Cobot's API (www.cobot.me and <space>.cobot.me): the OAuth authorize page and token exchange, the user,
# and a space's resources and bookings, as CobotDataSource/CobotExchangeService call them. Paths are /<subdomain>/...
# (the app's setting Cobot.Url = http://127.0.0.1:PORT/{0}). Memory only: seeded from data.json, codes and tokens issued here.
# Usage: python3 stubs/CobotApi/cobot_api.py [--port 9301] [--data stubs/CobotApi/data.json]
import argparse, datetime as dt, json, os, secrets, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, urlencode

class Store:
    def __init__(self, data):
        self.client, self.user, self.lock = data["client"], data["user"], threading.Lock()
        now = dt.datetime.now(dt.timezone.utc).replace(second=0, microsecond=0)
        now -= dt.timedelta(minutes=now.minute % 15)  # seeded times: minutes from the start's quarter hour
        at = lambda b, k: now + dt.timedelta(minutes=b[k])
        self.spaces = {s: {"resources": v["resources"], "bookings": [dict(b, id=str(i), start=at(b, "from"), end=at(b, "to"))
                       for i, b in enumerate(v["bookings"], 1)]} for s, v in data["spaces"].items()}
        self.codes, self.tokens = {}, set()

def cobot_time(t): return t.strftime("%Y/%m/%d %H:%M:%S +00:00")
def parse_query_time(s):  # "yyyy-MM-dd HH:mm +0000"; the app sends the '+' unescaped, so it arrives as a space
    d, t, *z = s.split()
    z = (z or ["0000"])[0]
    return dt.datetime.strptime(f"{d} {t} {z if z[0] in '+-' else '+' + z}", "%Y-%m-%d %H:%M %z")

class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body=None, headers=()):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(status)
        for k, v in headers: self.send_header(k, v)
        self.send_header("Content-Type", "application/json"); self.send_header("Content-Length", str(len(data))); self.end_headers()
        self.wfile.write(data)

    def route(self):
        u = urlsplit(self.path); parts = u.path.strip("/").split("/", 1)
        return parts[0], "/" + (parts[1] if len(parts) > 1 else ""), {k: v[0] for k, v in parse_qs(u.query).items()}

    def do_GET(self):
        st, (space, path, q) = self.server.store, self.route()
        if space == "www" and path == "/oauth/authorize":
            if q.get("client_id") != st.client["id"] or q.get("response_type") != "code" or not q.get("redirect_uri"):
                return self.reply(400, {"error": "invalid_request"})
            code = secrets.token_hex(8)
            with st.lock: st.codes[code] = q["redirect_uri"]
            sep = "&" if "?" in q["redirect_uri"] else "?"
            return self.reply(302, None, [("Location", q["redirect_uri"] + sep + urlencode({"code": code, "state": q.get("state", "")}))])
        if self.headers.get("Authorization", "")[7:] not in st.tokens: return self.reply(401, {"error": "invalid_token"})
        if space == "www" and path == "/api/user": return self.reply(200, st.user)
        if space not in st.spaces or space not in [m["space_subdomain"] for m in st.user.get("admin_of", []) + st.user.get("memberships", [])]:
            return self.reply(404, {"error": "space not found"})
        sp = st.spaces[space]
        if path == "/api/resources": return self.reply(200, sp["resources"])
        if path == "/api/bookings":
            start, end = parse_query_time(q["from"]), parse_query_time(q["to"])
            res = {r["id"]: r for r in sp["resources"]}
            return self.reply(200, [{"id": b["id"], "title": b["title"], "from": cobot_time(b["start"]), "to": cobot_time(b["end"]),
                                     "resource_name": res[b["resource_id"]]["name"], "resource": res[b["resource_id"]]}
                                    for b in sp["bookings"] if b["start"] < end and b["end"] > start])
        self.reply(404, {"error": "not found"})

    def do_POST(self):
        st, (space, path, _) = self.server.store, self.route()
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()).items()}
        if space == "www" and path == "/oauth/access_token":
            if form.get("client_id") != st.client["id"] or form.get("client_secret") != st.client["secret"]:
                return self.reply(401, {"error": "invalid_client"})
            with st.lock:
                if form.get("grant_type") != "authorization_code" or st.codes.pop(form.get("code"), None) is None:
                    return self.reply(400, {"error": "invalid_grant"})
                token = secrets.token_hex(16); st.tokens.add(token)
            return self.reply(200, {"access_token": token, "token_type": "bearer"})
        self.reply(404, {"error": "not found"})

if __name__ == "__main__":
    a = argparse.ArgumentParser()
    a.add_argument("--port", type=int, default=9301)
    a.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data.json"))
    args = a.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.store = Store(json.load(open(args.data)))
    print(f"Cobot API stand-in: http://127.0.0.1:{args.port}/{{0}}", flush=True)
    server.serve_forever()
