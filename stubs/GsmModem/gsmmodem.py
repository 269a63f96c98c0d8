#!/usr/bin/env python3
"""Stand-in GSM modem: a serial AT-command device on a pseudo-terminal made by socat.

Not a real modem. It answers the AT commands the message server sends (3GPP 27.005/27.007,
text mode) on the pseudo-terminal named by --link. Received SMS are fed to it as files
in the --inbox folder (first line: sender number, the rest: message text); each is stored in its
SIM memory and announced with +CMTI (or delivered with +CMT) as AT+CNMI asks. Every SMS sent with
AT+CMGS is written to the --sent folder as <n>.sms in the same format (first line: destination).

    python3 gsmmodem.py --link /dev/ttyUSB7 --inbox <dir> --sent <dir> [--imei N] [--number N]
"""
import argparse, datetime, os, re, select, signal, subprocess, sys

STATS = ["REC UNREAD", "REC READ", "STO UNSENT", "STO SENT", "ALL"]


class CmsError(Exception):
    pass


class Modem:
    def __init__(self, a, write):
        self.a, self.write = a, write
        self.echo, self.cnmi = True, [0, 0, 0, 0, 0]
        self.store, self.next_mr, self.sent_no = {}, 1, 0
        self.buf, self.body_for = b"", None

    def out(self, s):
        self.write(s.encode("latin-1", "replace") if isinstance(s, str) else s)

    # ---- incoming serial bytes ----
    def feed(self, data):
        self.buf += data
        while True:
            if self.body_for is not None:
                m = re.search(b"[\x1a\x1b]", self.buf)
                if not m:
                    return
                body, term, self.buf = self.buf[:m.start()], self.buf[m.start():m.end()], self.buf[m.end():]
                if self.echo:
                    self.out(body)
                target, self.body_for = self.body_for, None
                if term == b"\x1b":
                    self.out("\r\nOK\r\n")
                else:
                    self.send_sms(target, body.decode("latin-1"))
                continue
            m = re.search(b"[\r\n]", self.buf)
            if not m:
                return
            line, self.buf = self.buf[:m.start()], self.buf[m.end():]
            line = line.decode("latin-1").strip()
            if not line:
                continue
            if self.echo:
                self.out(line + "\r")
            self.command(line)

    # ---- commands ----
    def command(self, line):
        if not line.upper().startswith("AT"):
            return self.out("\r\nERROR\r\n")
        rest = line[2:]
        cmds = [c for c in re.findall(r'(?:[^;"]|"[^"]*")+', rest)] or [""]
        for c in cmds:
            try:
                r = self.one(c.strip())
            except CmsError as e:
                return self.out("\r\n+CMS ERROR: %d\r\n" % e.args[0])
            if r is None:                 # waiting for message body
                return
            if r is False:
                return self.out("\r\nERROR\r\n")
            for l in r:
                self.out("\r\n" + l + "\r\n")
        self.out("\r\nOK\r\n")

    def one(self, c):
        a, u = self.a, c.upper()
        info = {"+CGMI": a.manufacturer, "+GMI": a.manufacturer, "+CGMM": a.model, "+GMM": a.model,
                "+CGMR": a.revision, "+GMR": a.revision, "+CGSN": a.imei, "+GSN": a.imei, "+CIMI": a.imsi}
        if u in ("", "Z", "&F", "V1", "Q0", "&W") or re.fullmatch(r"(\+CFUN|\+CMEE|\+CSCS|\+CSMP|\+CSDH|\+CREG|\+IPR|\+IFC|&D|&C|S\d+)=.*", u) or re.fullmatch(r"(&[DCK]|V|Q|X)\d", u):
            return []
        if u in ("E0", "E1", "E"):
            self.echo = u == "E1"
            return []
        if u in info:
            return [info[u]]
        if u in ("+CGSN=1", "+CGSN=?"):
            return ['+CGSN: "%s"' % a.imei] if u == "+CGSN=1" else []
        if u in ("I", "I0"):
            return [a.manufacturer, a.model]
        if u == "+CNUM":
            return ['+CNUM: "","%s",%d' % (a.number, 145 if a.number.startswith("+") else 129)]
        if u == "+CSQ":
            return ["+CSQ: 20,0"]
        if u == "+CREG?":
            return ["+CREG: 0,1"]
        if u == "+CPIN?":
            return ["+CPIN: READY"]
        if u == "+COPS?":
            return ['+COPS: 0,0,"STANDIN"']
        if u == "+CSCA?":
            return ['+CSCA: "%s",145' % a.smsc]
        if u.startswith("+CSCA="):
            return []
        if u in ("+CMGF?", "+CMGF=1"):
            return ["+CMGF: 1"] if u == "+CMGF?" else []
        if u == "+CNMI?":
            return ["+CNMI: " + ",".join(map(str, self.cnmi))]
        if u.startswith("+CNMI="):
            vals = [int(v) if v else 0 for v in u[6:].split(",")]
            self.cnmi = (vals + [0] * 5)[:5]
            return []
        if u.startswith("+CPMS"):
            n = len(self.store)
            return ['+CPMS: "SM",%d,%d,"SM",%d,%d,"SM",%d,%d' % (n, a.capacity, n, a.capacity, n, a.capacity)]
        if u.startswith("+CMGL"):
            return self.list(c[6:].strip('"') if "=" in c else "ALL")
        if u.startswith("+CMGR="):
            idx = int(u[6:])
            if idx not in self.store:
                return False
            return self.render(idx, "+CMGR: ")
        if u.startswith("+CMGD="):
            p = [int(v) for v in u[6:].split(",")]
            flag = p[1] if len(p) > 1 else 0
            if flag == 0:
                self.store.pop(p[0], None)
            else:
                for i in list(self.store):
                    if flag == 4 or self.store[i]["stat"] != 0:
                        del self.store[i]
            return []
        if u.startswith("+CMGS="):
            dest = c[6:].split(",")[0].strip('"')
            if not re.fullmatch(r"\+?\d{3,20}", dest):
                raise CmsError(304)       # invalid destination address
            self.body_for = dest
            self.out("\r\n> ")
            return None
        return False

    def list(self, stat):
        stat = stat.upper()
        want = STATS.index(stat)
        lines = []
        for idx in sorted(self.store):
            if want == 4 or self.store[idx]["stat"] == want:
                lines += self.render(idx, "+CMGL: %d," % idx)
        return lines

    def render(self, idx, head):
        msg = self.store[idx]
        stat = msg["stat"]
        msg["stat"] = 1
        ts = msg["time"].strftime("%y/%m/%d,%H:%M:%S") + "+00"
        return [head + '"%s","%s",,"%s"\r\n%s' % (STATS[stat], msg["sender"], ts, msg["text"])]

    def send_sms(self, dest, text):
        self.sent_no += 1
        path = os.path.join(self.a.sent, "%d.sms" % self.sent_no)
        with open(path + ".tmp", "w", encoding="utf-8") as f:
            f.write(dest + "\n" + text)
        os.replace(path + ".tmp", path)
        mr, self.next_mr = self.next_mr, self.next_mr % 255 + 1
        self.out("\r\n+CMGS: %d\r\n\r\nOK\r\n" % mr)

    # ---- incoming SMS from the inbox folder ----
    def receive(self, sender, text):
        msg = {"sender": sender, "text": text, "time": datetime.datetime.now(), "stat": 0}
        if self.cnmi[1] == 2:
            ts = msg["time"].strftime("%y/%m/%d,%H:%M:%S") + "+00"
            return self.out('\r\n+CMT: "%s",,"%s"\r\n%s\r\n' % (sender, ts, text))
        if len(self.store) >= self.a.capacity:
            return
        idx = next(i for i in range(1, self.a.capacity + 1) if i not in self.store)
        self.store[idx] = msg
        if self.cnmi[1] in (1, 3):
            self.out('\r\n+CMTI: "SM",%d\r\n' % idx)


def main():
    p = argparse.ArgumentParser(description="stand-in GSM modem on a pseudo-terminal")
    p.add_argument("--link", required=True, help="path of the pseudo-terminal the program opens")
    p.add_argument("--inbox", required=True, help="folder of received SMS files to deliver")
    p.add_argument("--sent", required=True, help="folder the sent SMS are written to")
    p.add_argument("--imei", default="356938035643809")
    p.add_argument("--imsi", default="001010123456789")
    p.add_argument("--number", default="+15550100001")
    p.add_argument("--smsc", default="+15550199999")
    p.add_argument("--manufacturer", default="STANDIN")
    p.add_argument("--model", default="GSM-MODEM")
    p.add_argument("--revision", default="1.0")
    p.add_argument("--capacity", type=int, default=30)
    a = p.parse_args()
    os.makedirs(a.inbox, exist_ok=True)
    os.makedirs(a.sent, exist_ok=True)
    sock = subprocess.Popen(["socat", "PTY,link=%s,raw,echo=0,mode=666" % a.link, "STDIO"],
                            stdin=subprocess.PIPE, stdout=subprocess.PIPE, bufsize=0)
    signal.signal(signal.SIGTERM, lambda *x: sys.exit(0))

    def write(data):
        sock.stdin.write(data)
        sock.stdin.flush()
        if os.environ.get("GSMMODEM_TRACE"):
            sys.stderr.write("<-- %r\n" % data)

    modem = Modem(a, write)
    print("gsm modem stand-in on %s" % a.link, flush=True)
    try:
        while sock.poll() is None:
            r, _, _ = select.select([sock.stdout], [], [], 0.3)
            if r:
                data = os.read(sock.stdout.fileno(), 4096)
                if not data:
                    break
                if os.environ.get("GSMMODEM_TRACE"):
                    sys.stderr.write("--> %r\n" % data)
                modem.feed(data)
            for name in sorted(os.listdir(a.inbox)):
                path = os.path.join(a.inbox, name)
                if name.startswith(".") or name.endswith(".tmp") or not os.path.isfile(path):
                    continue
                with open(path, encoding="utf-8") as f:
                    sender, _, text = f.read().partition("\n")
                os.remove(path)
                modem.receive(sender.strip(), text.rstrip("\n"))
    finally:
        sock.terminate()


if __name__ == "__main__":
    main()
