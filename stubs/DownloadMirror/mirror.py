#!/usr/bin/env python3
# STAND-IN: the download mirror that update files come from, which cannot be reached here. A small
# HTTPS file server on 127.0.0.1 that serves the files of one folder with Content-Length and
# X-Dsa-Hash (the SHA-1 of the file in upper-case hex, or the text of <file>.sha1 beside it).
# For tests and runs only: setup.sh makes its certificate, trusts it for Mono and maps its name.
import argparse
import hashlib
import http.server
import os
import ssl


def handler_for(root):
    class Handler(http.server.BaseHTTPRequestHandler):
        def do_GET(self):
            name = os.path.basename(self.path.split('?')[0])
            path = os.path.join(root, name)
            if not name or not os.path.isfile(path):
                self.send_error(404)
                return
            with open(path, 'rb') as f:
                content = f.read()
            sidecar = path + '.sha1'
            if os.path.isfile(sidecar):
                with open(sidecar) as f:
                    digest = f.read().strip()
            else:
                digest = hashlib.sha1(content).hexdigest().upper()
            self.send_response(200)
            self.send_header('Content-Type', 'application/octet-stream')
            self.send_header('Content-Length', str(len(content)))
            self.send_header('X-Dsa-Hash', digest)
            self.end_headers()
            try:
                for start in range(0, len(content), 65536):
                    self.wfile.write(content[start:start + 65536])
            except (BrokenPipeError, ConnectionResetError, ssl.SSLError):
                pass

        def log_message(self, format, *args):
            pass

    return Handler


def main():
    parser = argparse.ArgumentParser(description='HTTPS file server for update downloads')
    parser.add_argument('--root', required=True, help='folder whose files are served')
    parser.add_argument('--port', type=int, default=443)
    parser.add_argument('--certs', required=True, help='folder holding server.crt and server.key (setup.sh)')
    args = parser.parse_args()

    server = http.server.ThreadingHTTPServer(('127.0.0.1', args.port), handler_for(os.path.abspath(args.root)))
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(args.certs, 'server.crt'), os.path.join(args.certs, 'server.key'))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print(f'serving {args.root} on https://downloadmirror.intel.com:{args.port}/', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
