# Stand-in for the portal and its update servers: a short HTTPS server on 127.0.0.1:443 serving site/.
# Every page sets a session cookie, as the portal's pages do.
import http.server, os, secrets, ssl

here = os.path.dirname(os.path.abspath(__file__))

class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=os.path.join(here, 'site'), **kwargs)

    def end_headers(self):
        if self.path.endswith(('/', '.html')) or '/?' in self.path:
            self.send_header('Set-Cookie', 'sid=%s; Path=/' % secrets.token_hex(8))
        super().end_headers()

server = http.server.ThreadingHTTPServer(('127.0.0.1', 443), Handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(os.path.join(here, 'portal.crt'), os.path.join(here, 'portal.key'))
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
