#!/usr/bin/env python3
"""Stand-in for the error-report receiver (ErrorReporting/Receiver.aspx), for local runs.

ErrorSender sends each report as an HTTP GET to http://www.reports.example/ErrorReporting/Receiver.aspx
with the report's fields in headers. Point that host name at this machine (/etc/hosts:
"127.0.0.1 www.reports.example") and run:  python3 stubs/ReportReceiver/receiver.py [file] [port]
(defaults: $STUB_LOG_DIR/error-reports.txt with STUB_LOG_DIR=/tmp, port 80, which needs root).
Each report's headers are appended to the file as sent (ErrorSender's escaping: #n newline,
#r carriage return, #A '#'), and the reply is a short text that SendingForm shows.
"""
import os
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FIELDS = ["OSVersion", "NETVersion", "AppName", "ErrorMessage", "ErrorTrace", "Package",
          "UserName", "UserEmail", "UserComment", "Script", "ObjDefinition"]
LOG = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.environ.get("STUB_LOG_DIR", "/tmp"), "error-reports.txt")
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 80
count = 0


class Receiver(BaseHTTPRequestHandler):
    def do_GET(self):
        global count
        count += 1
        lines = ["=== report %d, %s, %s" % (count, time.strftime("%Y-%m-%d %H:%M:%S"), self.path)]
        lines += ["%s: %s" % (name, self.headers[name]) for name in FIELDS if name in self.headers]
        with open(LOG, "a", encoding="utf-8") as f:
            f.write("\n".join(lines) + "\n")
        body = ("Thank you. Your report has been received (number %d)." % count).encode("ascii")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=us-ascii")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    do_POST = do_GET


if __name__ == "__main__":
    print("report receiver stand-in on port %d, writing %s" % (PORT, LOG), flush=True)
    ThreadingHTTPServer(("", PORT), Receiver).serve_forever()
