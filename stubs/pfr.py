# Stand-in for the fiscal processor (PFR). Usage: python3 stubs/pfr.py PORT PIN
import datetime, json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

port, pin = int(sys.argv[1]), sys.argv[2]
locked, count, kept = True, 0, {}


class Pfr(BaseHTTPRequestHandler):
    def answer(self, code, body=None):
        self.send_response(code)
        self.end_headers()
        self.wfile.write(json.dumps(body).encode() if body else b"")

    def do_GET(self):
        now = datetime.datetime.now().astimezone().isoformat()
        api = {"attention": 0, "environment-parameters": {"port": port}, "status": {"isPinRequired": locked, "invoiceCount": count, "sdcDateTime": now}}
        api.update(("invoices/request/" + k, v) for k, v in kept.items())
        self.answer(200 if self.path[8:] in api else 404, api.get(self.path[8:]))

    def do_POST(self):
        global locked, count
        body = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        if self.path.endswith("pin"):
            locked = locked and body != pin
            self.answer(200, "0100" if body == pin else "2100")
        elif locked or not body.get("items"):
            self.answer(400, {"modelState": [{"property": "items", "errors": ["1500" if locked else "2800"]}]})
        else:
            count += 1
            kept[self.headers["RequestId"]] = invoice = {"invoiceNumber": count, "totalAmount": sum(i["totalAmount"] for i in body["items"])}
            self.answer(200, invoice)


HTTPServer(("127.0.0.1", port), Pfr).serve_forever()
