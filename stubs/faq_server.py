#!/usr/bin/env python3
"""Stand-in for the servers of the support program (MotorLoader2online), which cannot be had here.

One local HTTP server on 127.0.0.1 that answers:
  GET  /xml-data               the support site's XML page: a line of text, then <textarea>, the FAQ
                               XML built from the six questions in table support_faq, then </textarea>
  GET  /norsavia-api?msg=TEXT  the answer service: {"Answer": ..., "Status": ...}; the answer of the
                               seeded question that shares the most words with TEXT, Status "wrong"
                               when none shares any; a lone 1..5 is taken as a rating
  POST /bot<token>/sendMessage the Telegram Bot API method: takes chat_id and text, appends what it
                               was sent as one JSON line to the --record file
The questions come from the support database through the `mariadb` command-line client.
Start: python3 stubs/faq_server.py [--port 18380] [--record FILE] [--db-host ... see --help]
"""
import argparse
import json
import os
import re
import subprocess
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse
from xml.sax.saxutils import escape

args = None


def faq_rows():
    """The first six (question, answer) rows of support_faq, in id order."""
    env = dict(os.environ, MYSQL_PWD=args.db_password)
    out = subprocess.run(
        ["mariadb", "--batch", "--skip-column-names", "--default-character-set=utf8mb4",
         "-h", args.db_host, "-P", str(args.db_port), "-u", args.db_user, args.db_name,
         "-e", "SELECT question, answer FROM support_faq ORDER BY id LIMIT 6"],
        env=env, capture_output=True, check=True).stdout.decode("utf-8")
    unescape = {"n": "\n", "t": "\t", "0": "\0", "\\": "\\"}
    return [tuple(re.sub(r"\\(.)", lambda m: unescape.get(m.group(1), m.group(1)), field)
                  for field in line.split("\t"))
            for line in out.split("\n") if line]


def stems(text):
    """Word stems (first five letters) of the words of four letters or more."""
    return {w[:5] for w in re.findall(r"\w+", text.lower()) if len(w) >= 4}


def answer(msg):
    msg = msg.strip()
    if msg in ("1", "2", "3", "4", "5"):
        return {"Answer": "Спасибо за оценку %s!" % msg, "Status": "rating"}
    words = stems(msg)
    best, score = None, 0
    for question, text in faq_rows():
        common = len(words & stems(question))
        if common > score:
            best, score = text, common
    if best is None:
        return {"Answer": "К сожалению, ответ на этот вопрос не найден. Попробуйте задать его иначе.",
                "Status": "wrong"}
    return {"Answer": best, "Status": "ok"}


def xml_page():
    items = "".join("<item><id>%d</id><question>%s</question><sentence>%s</sentence></item>"
                    % (i + 1, escape(q), escape(a)) for i, (q, a) in enumerate(faq_rows()))
    return ("<html><body><p>Частые вопросы для офлайн-режима</p>"
            "<textarea><?xml version=\"1.0\" encoding=\"utf-8\"?><faq>%s</faq></textarea>"
            "</body></html>" % items)


class Handler(BaseHTTPRequestHandler):
    sent = 0

    def reply(self, code, body, content_type):
        data = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        try:
            if url.path.endswith("/xml-data"):
                # No charset: the program decodes the page with its own code page.
                return self.reply(200, xml_page(), "text/html")
            if url.path.endswith("/norsavia-api"):
                msg = parse_qs(url.query).get("msg", [""])[0]
                return self.reply(200, json.dumps(answer(msg), ensure_ascii=False), "application/json")
        except subprocess.CalledProcessError as e:
            return self.reply(503, "database: " + e.stderr.decode("utf-8", "replace"), "text/plain")
        self.reply(404, "not found", "text/plain")

    def do_POST(self):
        if not re.fullmatch(r"/bot[^/]*/sendMessage", urlparse(self.path).path):
            return self.reply(404, json.dumps({"ok": False, "error_code": 404, "description": "Not Found"}),
                              "application/json")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        if self.headers.get("Content-Type", "").startswith("application/json"):
            fields = json.loads(body or "{}")
        else:
            fields = {k: v[0] for k, v in parse_qs(body).items()}
        chat_id, text = str(fields.get("chat_id", "")), str(fields.get("text", "")).strip()
        if not chat_id or not text:
            what = "chat not found" if not chat_id else "message text is empty"
            return self.reply(400, json.dumps({"ok": False, "error_code": 400, "description": "Bad Request: " + what}),
                              "application/json")
        Handler.sent += 1
        message = {"message_id": Handler.sent, "date": int(time.time()), "chat": {"id": int(chat_id)}, "text": text}
        if args.record:
            with open(args.record, "a", encoding="utf-8") as f:
                f.write(json.dumps(message, ensure_ascii=False) + "\n")
        self.reply(200, json.dumps({"ok": True, "result": message}, ensure_ascii=False), "application/json")


if __name__ == "__main__":
    p = argparse.ArgumentParser(description="Local stand-in for the support site, answer service and Telegram API.")
    p.add_argument("--port", type=int, default=18380)
    p.add_argument("--record", default="", help="file that gets one JSON line per message sent to Telegram")
    p.add_argument("--db-host", default="127.0.0.1")
    p.add_argument("--db-port", type=int, default=3306)
    p.add_argument("--db-user", default="faq")
    p.add_argument("--db-password", default="faq")
    p.add_argument("--db-name", default="support")
    args = p.parse_args()
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
