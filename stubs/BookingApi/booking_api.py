#!/usr/bin/env python3
# Stand-in for the Tallerel Booking API (<ServiceUrl>/api.mvc/v1/<Request>, form posts, JSON answers) as RoomMate's
# ServiceHttpSession, the requests of Web/Booking and RequireInsightsTokenAttribute call it: a cookie session after
# Authenticate, resources, locations, meetings and bookings (create, find, reschedule, delete) and auth-token checks.
# Memory only, seeded from data.json. Usage: python3 stubs/BookingApi/booking_api.py [--port 9302] [--data stubs/BookingApi/data.json]
import argparse, datetime as dt, json, os, secrets, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

def utc(s): return dt.datetime.strptime(s, "%Y-%m-%d %H:%M:%SZ").replace(tzinfo=dt.timezone.utc)
def js(t): return t.strftime("%Y-%m-%dT%H:%M:%SZ")

class Store:
    def __init__(self, data):
        self.lock, self.sessions = threading.Lock(), {}
        self.accounts, self.tokens, self.locations = data["accounts"], data["authTokens"], data["locations"]
        self.users = {u["Login"]: u for u in data["users"]}
        self.resources = {r["Id"]: r for r in data["resources"]}
        self.meetings, self.bookings = {}, {}
        now = dt.datetime.now(dt.timezone.utc).replace(second=0, microsecond=0)
        now -= dt.timedelta(minutes=now.minute % 15)  # seeded times: minutes from the start's quarter hour
        at = lambda m, k: now + dt.timedelta(minutes=m[k])
        for m in data["meetings"]:
            mid = self.create_meeting(m["subject"], m["owner"], at(m, "from"), at(m, "to"))
            self.add_booking(mid, m["resourceId"])

    def create_meeting(self, subject, owner, start, end):
        mid = len(self.meetings) + 1
        self.meetings[mid] = {"Id": mid, "Subject": subject, "owner": owner, "start": start, "end": end, "bookings": []}
        return mid

    def add_booking(self, mid, rid):
        bid = len(self.bookings) + 101
        self.bookings[bid] = {"Id": bid, "meeting": mid, "resource": rid, "start": self.meetings[mid]["start"], "end": self.meetings[mid]["end"]}
        self.meetings[mid]["bookings"].append(bid)
        return bid

    def zone(self, rid): return next(l["TimeZoneId"] for l in self.locations if l["Id"] == self.resources[rid]["LocationId"])
    def period(self, s, e, z): return {"StartUtc": js(s), "EndUtc": js(e), "TimeZoneId": z}

    def meeting_json(self, m, z):
        owner = self.users.get(m["owner"], {"Login": m["owner"], "FullName": m["owner"]})
        return {"Id": m["Id"], "Subject": m["Subject"], "PublicSubject": m["Subject"], "Period": self.period(m["start"], m["end"], z),
                "Owner": owner, "Contact": owner, "MeetingPlace": ", ".join(self.resources[self.bookings[b]["resource"]]["Name"] for b in m["bookings"]),
                "BookingIds": m["bookings"], "InternalParticipantCount": 1}

    def booking_json(self, b):
        z = self.zone(b["resource"])
        return {"Id": b["Id"], "Quantity": 1, "Period": self.period(b["start"], b["end"], z), "Resource": self.resources[b["resource"]],
                "MeetingInfo": self.meeting_json(self.meetings[b["meeting"]], z)}

class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body=None, cookie=None):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(status)
        if cookie: self.send_header("Set-Cookie", f"BookingSession={cookie}; Path=/; HttpOnly")
        self.send_header("Content-Type", "application/json"); self.send_header("Content-Length", str(len(data))); self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        st = self.server.store
        f = {k: v[0] for k, v in parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode(), keep_blank_values=True).items()}
        name = self.path.split("?")[0].rstrip("/").split("/")[-1]
        if "/api.mvc/v1/" not in self.path: return self.reply(404, "Not found")
        with st.lock:
            if name == "Authenticate":
                if st.accounts.get(f.get("login")) != f.get("password"): return self.reply(401, "Invalid login or password")
                sid = secrets.token_hex(12); st.sessions[sid] = f["login"]
                return self.reply(200, None, sid)
            cookie = dict(c.strip().split("=", 1) for c in self.headers.get("Cookie", "").split(";") if "=" in c)
            login = st.sessions.get(cookie.get("BookingSession"))
            if login is None: return self.reply(401, "Not authenticated")
            if name == "GetRooms": return self.reply(200, [r for r in st.resources.values() if r["Type"] == 1])
            if name == "FindResourcesByName": return self.reply(200, [r for r in st.resources.values() if f["searchTerm"].lower() in r["Name"].lower()])
            if name == "GetLocations": return self.reply(200, st.locations)
            if name == "VerifyAuthToken": return self.reply(200 if f.get("authToken") in st.tokens.get(f.get("realm"), []) else 403, None)
            if name == "GetResourceById":
                r = st.resources.get(int(f["id"]))
                return self.reply(200, r) if r else self.reply(404, "Resource not found")
            if name == "FindBookingsByResourceId":
                rid, s, e = int(f["id"]), utc(f["start"]), utc(f["end"])
                if rid not in st.resources: return self.reply(404, "Resource not found")
                return self.reply(200, [st.booking_json(b) for b in st.bookings.values() if b["resource"] == rid and b["start"] < e and b["end"] > s])
            if name == "GetBookingById":
                b = st.bookings.get(int(f["id"]))
                return self.reply(200, st.booking_json(b)) if b else self.reply(404, "Booking not found")
            if name == "GetMeetingById":
                m = st.meetings.get(int(f["id"]))
                return self.reply(200, st.meeting_json(m, "UTC")) if m else self.reply(404, "Meeting not found")
            if name == "CreateMeeting":
                return self.reply(200, st.create_meeting(f["subject"], f["ownerLogin"], utc(f["startUtc"]), utc(f["endUtc"])))
            if name == "AddBooking":
                mid, rid = int(f["meetingId"]), int(f["resourceId"])
                if mid not in st.meetings or rid not in st.resources: return self.reply(404, "Meeting or resource not found")
                if st.resources[rid].get("PermissionType", 0) < 3: return self.reply(403, "No permission to book this resource")
                m = st.meetings[mid]
                if any(b["resource"] == rid and b["start"] < m["end"] and b["end"] > m["start"] for b in st.bookings.values()):
                    return self.reply(409, "The resource is already booked in this period")
                return self.reply(200, st.add_booking(mid, rid))
            if name in ("RescheduleBooking", "DeleteBooking"):
                b = st.bookings.get(int(f["bookingId"]))
                if b is None: return self.reply(404, "Booking not found")
                if st.resources[b["resource"]].get("PermissionType", 0) < 4: return self.reply(403, "No permission to alter this booking")
                if name == "DeleteBooking":
                    del st.bookings[b["Id"]]; st.meetings[b["meeting"]]["bookings"].remove(b["Id"])
                else:
                    b["start"], b["end"] = utc(f["startUtc"]), utc(f["endUtc"])
                return self.reply(200, None)
        self.reply(404, "Unknown request: " + name)

if __name__ == "__main__":
    a = argparse.ArgumentParser()
    a.add_argument("--port", type=int, default=9302)
    a.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data.json"))
    args = a.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.store = Store(json.load(open(args.data)))
    print(f"Tallerel Booking API stand-in: http://127.0.0.1:{args.port}/", flush=True)
    server.serve_forever()
