#!/usr/bin/env python3
"""Stand-in for the driving school's web service, whose real server is not here.

It answers the calls that the program makes, from the files in stubs/data/:
  GET /                                        200, the reachability check (no credentials)
  /php/fetch_codes2.php?kdnr=K&filter=F        the codes of customer K (filter 1: not ended)
  /php/fetch_codes.php?code=C                  one code
  /php/fetch_stats_details3.php?CODE=C         the answer index of code C (data/stats/C.txt)
  /php/lock_resource.php?owner=O&rsc=R&secs=S  OK, or LOCKED:<seconds until R is free>
  /php/getSqlite.php                           the databases below, built from data/*.sql
  GET /DB/<name>.zip                           one of them (no credentials)
Every /php/ request needs an 'Authorization: Basic' header, else 401.
Usage: python3 stubs/server.py [port]   (default 8080, bound to 127.0.0.1)
"""
import json, math, os, sqlite3, sys, tempfile, threading, time, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'data')
CODES = json.load(open(os.path.join(DATA, 'codes.json'), encoding='utf-8'))
STATS = {f[:-4]: open(os.path.join(DATA, 'stats', f), encoding='utf-8').read() for f in os.listdir(os.path.join(DATA, 'stats'))}
LOCKS = {}  # resource -> (owner, time when it is free again)
LOCKS_GUARD = threading.Lock()


def build_databases(folder):
    """Builds each data/NAME.sql into a SQLite file NAME, zipped as folder/DB/NAME.zip."""
    os.makedirs(os.path.join(folder, 'DB'))
    files = {}
    for sql in sorted(f for f in os.listdir(DATA) if f.endswith('.sql')):
        name = sql[:-4]
        db = sqlite3.connect(os.path.join(folder, name))
        db.executescript(open(os.path.join(DATA, sql), encoding='utf-8').read())
        db.close()
        path = 'DB/' + name + '.zip'
        with zipfile.ZipFile(os.path.join(folder, path), 'w', zipfile.ZIP_DEFLATED) as z:
            z.write(os.path.join(folder, name), name)
        files['/' + path] = os.path.join(folder, path)
    return files


def as_json(value):
    return json.dumps(value, ensure_ascii=False, separators=(',', ':'))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == '/':
            return self.send(200, 'OK')
        if url.path in DATABASES:
            return self.send(200, open(DATABASES[url.path], 'rb').read(), 'application/zip')
        if not url.path.startswith('/php/'):
            return self.send(404, 'Not found')
        if not self.headers.get('Authorization', '').startswith('Basic '):
            return self.send(401, 'Unauthorized')
        page = url.path[len('/php/'):]
        if page == 'fetch_codes2.php':
            rows = [r for r in CODES if r['KdNr'] == q.get('kdnr') and not (q.get('filter') == '1' and r['Beendet'] == '1')]
            return self.send(200, as_json({'ROWS': len(rows), 'DATA': rows}))
        if page == 'fetch_codes.php':
            rows = [r for r in CODES if r['Code'] == q.get('code')]
            return self.send(200, as_json(dict({'ROWS': len(rows)}, **(rows[0] if rows else {}))))
        if page == 'fetch_stats_details3.php':
            return self.send(200, STATS.get(q.get('CODE'), ''))
        if page == 'lock_resource.php':
            return self.send(200, lock(q.get('owner'), q.get('rsc', ''), int(q.get('secs', '0'))))
        if page == 'getSqlite.php':
            return self.send(200, '\n'.join(p[1:] for p in DATABASES))
        return self.send(404, 'Not found')

    def send(self, status, body, content_type='text/plain; charset=utf-8'):
        data = body if isinstance(body, bytes) else body.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def lock(owner, rsc, secs):
    """Gives rsc to owner for secs seconds when it is free, expired or already the owner's."""
    now = time.time()
    with LOCKS_GUARD:
        holder, until = LOCKS.get(rsc, (None, 0))
        if until <= now or holder == owner:
            LOCKS[rsc] = (owner, now + secs)
            return 'OK'
        return 'LOCKED:%d' % math.ceil(until - now)


if __name__ == '__main__':
    DATABASES = build_databases(tempfile.mkdtemp(prefix='stub-db-'))
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
