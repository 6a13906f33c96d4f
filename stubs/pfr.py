# Stand-in for the fiscal processor (PFR), for tests and tries. Usage: python3 stubs/pfr.py PORT PIN
import datetime, json, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

port, pin = int(sys.argv[1]), sys.argv[2]
locked, count, kept = True, 0, {}


class Pfr(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, body=None):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        now = datetime.datetime.now().astimezone().isoformat()
        answers = {"/api/v3/attention": None, "/api/v3/status": {"isPinRequired": locked, "invoiceCount": count, "sdcDateTime": now},
                   "/api/v3/environment-parameters": {"port": port}}
        answers.update(("/api/v3/invoices/request/" + k, v) for k, v in kept.items())
        self.answer(200, answers[self.path]) if self.path in answers else self.answer(404)

    def do_POST(self):
        global locked, count
        body = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        if self.path == "/api/v3/pin":
            locked = locked and body != pin
            self.answer(200, "0100" if body == pin else "2100")
        elif locked or not body.get("items"):
            self.answer(400, {"modelState": [{"property": "items", "errors": ["1500" if locked else "2800"]}]})
        else:
            count += 1
            kept[self.headers["RequestId"]] = {"invoiceNumber": "PFR-%d" % count, "totalAmount": sum(i["totalAmount"] for i in body["items"])}
            self.answer(200, kept[self.headers["RequestId"]])


ThreadingHTTPServer(("127.0.0.1", port), Pfr).serve_forever()
