#!/usr/bin/env python3
"""Stand-in for the game's update mirror (issue 7): a static HTTPS server for the host names in
src/Program.cs. It answers a request by the file name at the end of its path, from the run
folder (version.txt, updata.exe, made by ./start) or from www/ (about*.txt, help*.txt).
Usage: mirror.py RUNDIR (RUNDIR holds cert.pem, key.pem)."""
import http.server, os, ssl, sys, urllib.parse

RUN = sys.argv[1]
WWW = os.path.join(os.path.dirname(os.path.abspath(__file__)), "www")

class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        name = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path).rsplit("/", 1)[-1]
        for d in (RUN, WWW):
            p = os.path.join(d, name)
            if name and os.path.isfile(p):
                data = open(p, "rb").read()
                self.send_response(200)
                self.send_header("Content-Length", str(len(data)))
                self.end_headers()
                self.wfile.write(data)
                return
        self.send_error(404)

srv = http.server.ThreadingHTTPServer(("127.0.0.1", 443), Handler)
ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
ctx.load_cert_chain(os.path.join(RUN, "cert.pem"), os.path.join(RUN, "key.pem"))
srv.socket = ctx.wrap_socket(srv.socket, server_side=True)
srv.serve_forever()
