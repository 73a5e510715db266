# Test SMTP server for the mail client (started by stubs/mailhost.sh; not the product): listens on
# 127.0.0.1:1025 with STARTTLS, requires AUTH PLAIN/LOGIN against the mailhost passwd-file and delivers
# each message into the recipients' Maildir/new. Usage: /usr/bin/python3 smtpd.py STATE_DIR
import asyncio, hmac, logging, os, pwd, signal, socket, ssl, sys, time, warnings
warnings.filterwarnings("ignore")
logging.getLogger("mail.log").setLevel(logging.ERROR)
import crypt
from aiosmtpd.smtp import SMTP, AuthResult

state = sys.argv[1]
vmail = pwd.getpwnam("vmail")
counter = 0

def users():
    res = {}
    with open(os.path.join(state, "users")) as f:
        for line in f:
            parts = line.rstrip("\n").split(":")
            if len(parts) > 1:
                res[parts[0].lower()] = parts[1]
    return res

def check(stored, password):
    if stored.startswith("{PLAIN}"):
        return hmac.compare_digest(stored[7:], password)
    if stored.startswith("{"):
        stored = stored[stored.index("}") + 1:]
    return hmac.compare_digest(crypt.crypt(password, stored) or "", stored)

def authenticator(server, session, envelope, mechanism, data):
    try:
        stored = users().get(data.login.decode().lower())
        ok = stored is not None and check(stored, data.password.decode())
    except Exception as e:
        print("auth error:", e, flush=True)
        ok = False
    return AuthResult(success=ok, handled=False, auth_data=data)

def deliver(email, content):
    global counter
    counter += 1
    md = os.path.join(state, "mail", email, "Maildir")
    for sub in ("", "tmp", "new", "cur"):
        os.makedirs(os.path.join(md, sub), exist_ok=True)
        os.chown(os.path.join(md, sub), vmail.pw_uid, vmail.pw_gid)
    now = time.time()
    name = "%d.M%dP%dQ%d.%s" % (now, (now % 1) * 1e6, os.getpid(), counter, socket.gethostname())
    tmp = os.path.join(md, "tmp", name)
    with open(tmp, "wb") as f:
        f.write(content)
        f.flush()
        os.fsync(f.fileno())
    os.chown(tmp, vmail.pw_uid, vmail.pw_gid)
    os.rename(tmp, os.path.join(md, "new", name))

class Handler:
    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if address.lower() not in users():
            return "550 5.1.1 <%s>: unknown user" % address
        envelope.rcpt_tos.append(address)
        return "250 OK"

    async def handle_DATA(self, server, session, envelope):
        for rcpt in envelope.rcpt_tos:
            deliver(rcpt.lower(), envelope.original_content)
        print("delivered from %s to %s" % (envelope.mail_from, ", ".join(envelope.rcpt_tos)), flush=True)
        return "250 OK delivered"

tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(os.path.join(state, "cert.pem"), os.path.join(state, "key.pem"))
loop = asyncio.new_event_loop()
asyncio.set_event_loop(loop)
server = loop.run_until_complete(loop.create_server(
    lambda: SMTP(Handler(), hostname="localhost", tls_context=tls, auth_required=True, auth_require_tls=False,
                 authenticator=authenticator, enable_SMTPUTF8=True, loop=loop), "127.0.0.1", 1025))
loop.add_signal_handler(signal.SIGTERM, loop.stop)
loop.add_signal_handler(signal.SIGINT, loop.stop)
with open(os.path.join(state, "smtpd.pid"), "w") as f:
    f.write(str(os.getpid()))
print("smtpd listening on 127.0.0.1:1025", flush=True)
loop.run_forever()
server.close()
