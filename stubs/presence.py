#!/usr/bin/env python3
"""Local replacement for the presence service the client (src/Online.cs) talks to.

For running and testing the client only; this is NOT the real service. It speaks the same
protocol: every call is {server}/on?cmd=..., replies are CRLF lines (+OK, +MORE, -ERR, "* u ...").
Register tokens are printed as "TOKEN email token" (and kept in DIR/tokens/) instead of being mailed.

    python3 stubs/presence.py --port 8089 [--version 1.0.0] [--state DIR] [--poll-wait 25]
"""
import argparse, base64, json, os, re, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit, quote

ONLINE_FOR = 360                  # an "online" state older than this counts as offline
lock = threading.Condition()      # guards everything below
users = {}                        # lower email -> record
asks = {}                         # lower email asked -> {lower asker: asker as spelt}
pics = {}                         # lower email -> picture bytes
events = []                       # (seq, lower recipient, fields)
seq = 0
args = None

def now():
    return int(time.time())

def say(msg):                     # one write per line, so lines from threads do not mix
    sys.stdout.write(msg + '\n')
    sys.stdout.flush()

def line(**f):
    # values must not hold the client's separators (space, [, ], CR, LF)
    esc = lambda v: re.sub(r'[ \[\]\r\n\t%]', lambda m: '%%%02X' % ord(m.group()), str(v))
    return '* u ' + ' '.join('%s=%s' % (k, esc(v)) for k, v in f.items())

def path(*p):
    return os.path.join(args.state, *p)

def save():
    if args.state:
        data = {'asks': asks, 'users': {k: dict(u, tells=sorted(u['tells']), gets=sorted(u['gets']))
                                        for k, u in users.items()}}
        with open(path('users.json.new'), 'w') as f:
            json.dump(data, f, indent=1)
        os.replace(path('users.json.new'), path('users.json'))

def load():
    for d in ('tokens', 'pics'):
        os.makedirs(path(d), exist_ok=True)
    if os.path.exists(path('users.json')):
        with open(path('users.json')) as f:
            data = json.load(f)
        asks.update(data['asks'])
        for k, u in data['users'].items():
            users[k] = dict(u, tells=set(u['tells']), gets=set(u['gets']))
            if os.path.exists(pic_path(k)):
                with open(pic_path(k), 'rb') as f:
                    pics[k] = f.read()

def pic_path(key):
    return path('pics', quote(key, safe='@.-_+'))

def state_of(u):
    return 'offline' if u['s'] == 'online' and now() - u['t'] > ONLINE_FOR else u['s']

def sees(a, b):
    """User a may see user b's state when b tells a and a gets b; everyone sees himself."""
    ua, ub = users.get(a), users.get(b)
    if not ua or not ub:
        return False
    return a == b or ((a in ub['tells'] or '*@*' in ub['tells']) and (b in ua['gets'] or '*@*' in ua['gets']))

def fields(u, act='', mid='', t=None):
    return dict(e=u['e'], t=u['t'] if t is None else t, devname=u['devname'] or '-', pic=u['pic'],
                s=state_of(u), act=act, mid=mid)

def emit(to, f):
    global seq
    seq += 1
    events.append((seq, to, f))
    del events[:-5000]
    lock.notify_all()

def emit_state(key):
    for a in users:
        if users[a]['active'] and sees(a, key):
            emit(a, fields(users[key]))

def parse_friends(text):
    """Lines "email|" + t/g flags + "z" -> [(email, tell, get)]."""
    out = []
    for l in (text or '').splitlines():
        if '|' in l:
            e, fl = l.strip().rsplit('|', 1)
            out.append((e.strip(), 't' in fl, 'g' in fl))
    return out

def multipart(body, ctype):
    """multipart/form-data -> {name: (bytes, content type)}"""
    m, res = re.search(r'boundary="?([^";]+)"?', ctype), {}
    for part in (body.split(b'--' + m.group(1).encode())[1:] if m else []):
        if part.startswith(b'--'):
            break
        head, _, data = part.partition(b'\r\n\r\n')
        head = head.decode('utf-8', 'replace')
        n, t = re.search(r'[; ]name="([^"]*)"', head), re.search(r'(?i)content-type:\s*([^\r\n;]+)', head)
        if n:
            res[n.group(1)] = (data[:-2] if data.endswith(b'\r\n') else data, t.group(1).strip() if t else '')
    return res

class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, fmt, *a):
        say('%s %s%s' % (time.strftime('%H:%M:%S'), fmt % a, getattr(self, 'note', '')))

    def reply(self, text, code=200, ctype='text/plain', headers=()):
        data = text.encode() if isinstance(text, str) else text
        try:
            self.send_response(code)
            for h in [('Content-Type', ctype), ('Content-Length', str(len(data)))] + list(headers):
                self.send_header(*h)
            self.end_headers()
            self.wfile.write(data)
        except (BrokenPipeError, ConnectionResetError):      # e.g. a poll the client aborted
            self.close_connection = True

    def do_GET(self):
        self.handle_req(b'')

    def do_POST(self):
        self.handle_req(self.rfile.read(int(self.headers.get('Content-Length') or 0)))

    def handle_req(self, body):
        url, self.note = urlsplit(self.path), ''
        if url.path == '/yesversion.dat':
            return self.reply(args.version)
        if url.path != '/on':
            return self.reply('-ERR not found\r\n', 404)
        p = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        ctype, files = self.headers.get('Content-Type', ''), {}
        if ctype.startswith('multipart/form-data'):
            files = multipart(body, ctype)
            p.update({k: d.decode('utf-8', 'replace') for k, (d, t) in files.items() if k != 'attach'})
        elif body:
            p.update({k: v[0] for k, v in parse_qs(body.decode('utf-8', 'replace'), keep_blank_values=True).items()})
        with lock:                    # the answer is built under the lock and written after it
            r = self.dispatch(p.get('cmd', ''), p, files)
            if p.get('cmd') in ('register', 'activate', 'setfriends', 'whofriends', 'askfriend', 'set', 'setimage'):
                save()
        self.reply(*(r if isinstance(r, tuple) else (r,)))

    def dispatch(self, cmd, p, files):
        self.note = ' cmd=%s' % cmd
        if cmd in ('register', 'activate'):
            return getattr(self, cmd)(p.get('user', '').strip(), p.get('token', '').strip())
        auth, challenge = self.headers.get('Authorization', ''), [('WWW-Authenticate', 'Basic realm="presence"')]
        if not auth.startswith('Basic '):
            return '-ERR 401 authorization required\r\n', 401, 'text/plain', challenge
        try:
            name, _, pw = base64.b64decode(auth[6:]).decode('utf-8').partition(':')
        except ValueError:
            name, pw = '', ''
        me = name.strip().lower()
        u, self.note = users.get(me), ' cmd=%s user=%s' % (cmd, me)
        if not u or not u['active'] or not secrets.compare_digest(u['pass'].encode(), pw.encode()):
            return '-ERR 401 bad user or password\r\n', 401, 'text/plain', challenge
        f = getattr(self, 'cmd_' + cmd, None)
        return f(me, u, p, files) if f else '-ERR unknown command\r\n'

    def register(self, email, _):
        if not re.fullmatch(r'[^@/\s]+@[^@/\s]+', email):
            return '-ERR bad user\r\n'
        u = users.setdefault(email.lower(), dict(e=email, token='', active=False, pic=0, s='offline', devname='',
                                                 t=0, ver='', tells=set(), gets=set(), ctype='', **{'pass': ''}))
        u['token'] = secrets.token_hex(4)
        say('TOKEN %s %s' % (email, u['token']))
        if args.state:
            with open(path('tokens', email), 'w') as f:
                f.write(u['token'] + '\n')
        return '+OK token sent\r\n'

    def activate(self, email, token):
        u = users.get(email.lower())
        if not u or not u['token'] or not secrets.compare_digest(u['token'].encode(), token.encode()):
            return '-ERR bad token\r\n'
        u.update(token='', active=True, **{'pass': secrets.token_urlsafe(12)})
        return '+OK pass=%s\r\n' % u['pass']

    def cmd_setfriends(self, me, u, p, files):
        fr = parse_friends(p.get('friends'))
        u['tells'], u['gets'] = {e.lower() for e, t, g in fr if t}, {e.lower() for e, t, g in fr if g}
        return '+OK\r\n'

    def cmd_whofriends(self, me, u, p, files):
        out, mine = [], asks.get(me, {})
        for e, t, g in parse_friends(p.get('friends')):
            b = users.get(e.lower())
            r = 'unknown' if not b else 'online' if sees(me, e.lower()) and state_of(b) == 'online' else 'offline'
            out.append(line(e=e, result=r, pic=b['pic'] if b else 0))
            mine.pop(e.lower(), None)         # an ask is answered once the asker is on the list
        out += [line(e=e, result='ask', pic=users[k]['pic'] if k in users else 0) for k, e in mine.items()]
        return '\r\n'.join(out + ['+OK\r\n'])

    def cmd_askfriend(self, me, u, p, files):
        to = p.get('friend', '').strip().lower()
        if '@' not in to:
            return '-ERR bad friend\r\n'
        asks.setdefault(to, {})[me] = u['e']
        return '+OK\r\n'

    def cmd_set(self, me, u, p, files):
        u.update(s=p.get('state') or 'online', devname=p.get('devname', ''), t=now(), ver=p.get('ver', ''))
        emit_state(me)
        return '+OK\r\n'

    def cmd_setact(self, me, u, p, files):
        to = p.get('to', '').strip().lower()
        if to in users:
            emit(to, fields(u, p.get('activity', ''), p.get('mid', ''), now()))
        return '+OK\r\n'

    def cmd_updates(self, me, u, p, files):
        out = ['+MORE sid=%d time=%d' % (seq, now())]
        out += [line(**fields(users[b])) for b in users if users[b]['t'] and sees(me, b)]
        return '\r\n'.join(out + ['+OK\r\n'])

    def cmd_poll(self, me, u, p, files):
        sid = int(p['sid']) if p.get('sid', '').isdigit() else 0
        end = time.time() + args.poll_wait
        while True:
            evs = [f for s, to, f in events if s > sid and to == me]
            if evs or sid > seq or time.time() >= end:      # sid > seq: the server was restarted
                break
            lock.wait(end - time.time())
        return '\r\n'.join(['+MORE sid=%d time=%d' % (seq, now())] + [line(**f) for f in evs] + ['+OK\r\n'])

    def cmd_getimage(self, me, u, p, files):
        key = p.get('user', '').strip().lower()
        if key not in pics:
            return '-ERR no image\r\n', 404
        return pics[key], 200, users[key]['ctype']

    def cmd_setimage(self, me, u, p, files):
        data = files.get('attach', (b'',))[0]
        if not data:
            return '-ERR no image attached\r\n'
        pics[me] = data
        if args.state:
            with open(pic_path(me), 'wb') as f:
                f.write(data)
        u.update(pic=u['pic'] + 1, ctype='image/png' if data[:4] == b'\x89PNG' else
                 'image/gif' if data[:4] == b'GIF8' else 'image/bmp' if data[:2] == b'BM' else 'image/jpeg')
        emit_state(me)
        return '+OK\r\n'

if __name__ == '__main__':
    ap = argparse.ArgumentParser(description='Local replacement for the presence service (not the real one).')
    ap.add_argument('--port', type=int, default=8089)
    ap.add_argument('--version', default='1.0.0', help='what GET /yesversion.dat answers')
    ap.add_argument('--state', help='folder for users, pictures and tokens (memory only if not given)')
    ap.add_argument('--poll-wait', type=float, default=25, help='longest wait of a poll, seconds')
    args = ap.parse_args()
    if args.state:
        load()
    srv = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    srv.daemon_threads = True
    say('presence replacement ready on http://127.0.0.1:%d (version %s, state %s)'
        % (args.port, args.version, args.state or 'in memory only'))
    srv.serve_forever()
