# Stand-in for the analytics server, to try the example: python3 stubs/analytics_server.py PORT
# A POST is answered 200 and each line of its body printed; a GET serves the current folder's files.
import sys
from http.server import HTTPServer, SimpleHTTPRequestHandler


class Handler(SimpleHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"])).decode()
        print(*body.splitlines(), sep="\n", flush=True)
        self.send_response(200)
        self.end_headers()


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
