#!/usr/bin/env python3
"""Stand-in for the remote-device server of the configurator (MelreLor), which cannot be had here.

A local HTTP server on 127.0.0.1 that holds accounts, their remote units and update jobs, and answers
the WEB device provider (WebDeviceProvider.cs). Every request is a POST of a JSON object that carries
the account's login, password and id; a wrong password (or an unknown login or id) is refused with 403.
  POST /api/units  {}                -> {"units": [{"serial", "name", "firmware", "bootloader",
                                         "settingsType", "state", "tasks": [names]}]}
  POST /api/jobs   {"serial", "task"} -> {"job": N}   starts BootloaderUpdate, FirmwareUpdate or
                                         SettingsUpdate of a unit (404 for another unit or task)
  POST /api/job    {"job": N}         -> {"progress", "state", "message"}; each query advances the job
                                         by --step percent, "running" until 100, then "done" (the unit
                                         then holds the server's firmware or bootloader); a unit marked
                                         "fail" stops at 60 % with "failed"
A unit offers BootloaderUpdate while its bootloader differs from the server's, and always
FirmwareUpdate and SettingsUpdate.
Start: python3 stubs/remote_server.py [--port 18500] [--data FILE] [--step 20]
The data file is JSON shaped as SAMPLE below, which is served when no file is given.
"""
import argparse
import json
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SAMPLE = {
    "firmware": "3.2", "bootloader": "1.4",
    "accounts": [{"login": "fleet", "password": "secret", "id": "1234567", "units": [
        {"serial": "X21TM-000101", "name": "Truck 1", "firmware": "3.1", "bootloader": "1.3", "settingsType": 3, "state": "Online"},
        {"serial": "X21NG-000202", "name": "Truck 2", "firmware": "3.2", "bootloader": "1.4", "settingsType": 2, "state": "Online"},
        {"serial": "X21TM-000303", "name": "Truck 3", "firmware": "3.0", "bootloader": "1.4", "settingsType": 3, "state": "Online", "fail": True},
    ]}],
}
TASKS = ("BootloaderUpdate", "FirmwareUpdate", "SettingsUpdate")

data = None
jobs = []
lock = threading.Lock()
step = 20


def offered(unit):
    return [t for t in TASKS if t != "BootloaderUpdate" or unit["bootloader"] != data["bootloader"]]


def account_of(request):
    for account in data["accounts"]:
        if account["login"] == request.get("login") and account["id"] == request.get("id"):
            return account if account["password"] == request.get("password") else None
    return None


def advance(job):
    """One more step of a running job; the unit takes the update's result at 100 %."""
    unit = job["unit"]
    if job["state"] != "running":
        return
    job["progress"] = min(100, job["progress"] + step)
    if unit.get("fail") and job["progress"] >= 60:
        job["progress"], job["state"], job["message"] = 60, "failed", "update failed"
        unit["state"] = "Online"
    elif job["progress"] == 100:
        job["state"], job["message"] = "done", "done"
        if job["task"] == "FirmwareUpdate":
            unit["firmware"] = data["firmware"]
        elif job["task"] == "BootloaderUpdate":
            unit["bootloader"] = data["bootloader"]
        unit["state"] = "Online"
    else:
        job["message"] = "%s %d%%" % (job["task"], job["progress"])


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body):
        raw = json.dumps(body).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def do_POST(self):
        request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        with lock:
            account = account_of(request)
            if account is None:
                return self.answer(403, {"error": "wrong login, password or id"})
            if self.path == "/api/units":
                return self.answer(200, {"units": [dict({k: v for k, v in u.items() if k != "fail"}, tasks=offered(u))
                                                   for u in account["units"]]})
            if self.path == "/api/jobs":
                unit = next((u for u in account["units"] if u["serial"] == request.get("serial")), None)
                if unit is None or request.get("task") not in offered(unit):
                    return self.answer(404, {"error": "no such unit or task"})
                jobs.append({"account": account, "unit": unit, "task": request["task"], "progress": 0,
                             "state": "running", "message": request["task"]})
                unit["state"] = "Updating"
                return self.answer(200, {"job": len(jobs) - 1})
            if self.path == "/api/job":
                number = request.get("job")
                if not isinstance(number, int) or not 0 <= number < len(jobs) or jobs[number]["account"] is not account:
                    return self.answer(404, {"error": "no such job"})
                job = jobs[number]
                advance(job)
                return self.answer(200, {k: job[k] for k in ("progress", "state", "message")})
        self.answer(404, {"error": "unknown path"})

    def log_message(self, *args):
        pass


def main():
    global data, step
    parser = argparse.ArgumentParser(description="Stand-in for the remote-device server.")
    parser.add_argument("--port", type=int, default=18500)
    parser.add_argument("--data", help="JSON file of the accounts and units (default: the sample)")
    parser.add_argument("--step", type=int, default=20, help="percent a job advances per query")
    args = parser.parse_args()
    step = args.step
    if args.data:
        with open(args.data, encoding="utf-8") as f:
            data = json.load(f)
    else:
        data = json.loads(json.dumps(SAMPLE))
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
