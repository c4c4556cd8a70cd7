#!/usr/bin/env python3
# Stand-in for the LabelCreator update server (NOT the real one), for local tests only.
# It answers GET .../version?clientVersion=X as the program's ServerVersion expects, computed from
# a releases file (default: releases.json beside this script). The program reaches it as an HTTP
# proxy: http_proxy=http://127.0.0.1:PORT, so request lines may carry an absolute URL.
# Usage: python3 update_server.py [PORT [RELEASES_FILE]]
#   or env UPDATE_STUB_PORT (default 8765) and UPDATE_STUB_RELEASES.
import datetime
import json
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("UPDATE_STUB_PORT", "8765"))
RELEASES = sys.argv[2] if len(sys.argv) > 2 else os.environ.get("UPDATE_STUB_RELEASES", os.path.join(HERE, "releases.json"))


def version_key(text):
    try:
        return tuple(int(part) for part in text.split("."))
    except (AttributeError, ValueError):
        return ()


def ms_date(text):
    day = datetime.datetime.strptime(text, "%Y-%m-%d").replace(tzinfo=datetime.timezone.utc)
    return "/Date(%d)/" % int(day.timestamp() * 1000)


def answer(client_version):
    with open(RELEASES, encoding="utf-8") as f:
        releases = sorted(json.load(f), key=lambda r: version_key(r["version"]), reverse=True)
    client = version_key(client_version)
    body = json.dumps({
        "clientVersion": client_version,
        "serverVersion": releases[0]["version"] if releases else "",
        "whatsNew": [{"version": r["version"], "releaseDate": ms_date(r["date"]), "whatsNew": r["notes"]}
                     for r in releases if version_key(r["version"]) > client],
    })
    # JavaScriptSerializer reads dates only as "\/Date(ms)\/" (escaped slashes).
    return re.sub(r'"/Date\((-?\d+)\)/"', r'"\\/Date(\1)\\/"', body)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if not url.path.endswith("/version"):
            self.send_error(404)
            return
        client_version = parse_qs(url.query).get("clientVersion", [""])[0]
        data = answer(client_version).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    print("update server stand-in on 127.0.0.1:%d, releases %s" % (PORT, RELEASES), flush=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
