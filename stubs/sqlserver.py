"""Stand-in for SQL Server: speaks TDS to SqlClient on 127.0.0.1:1433, runs the SQL in SQLite."""
import socketserver, sqlite3, struct

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
NVARCHAR = b'\xe7\x40\x1f\x09\x04\xd0\x00\x34'


def text(s, size='B', unit=2):
    b = str(s).encode('utf-16le')
    return struct.pack('<' + size, len(b) // unit) + b


def done(token, status, cmd=0, count=0):
    return struct.pack('<BHHQ', token, status, cmd, count)


def value(f, v):
    if v is None:
        return b'\xff\xff' if f == 's' else b'\0'
    return text(v, 'H', 1) if f == 's' else b'\x08' + struct.pack('<' + f, v)


def run(sql, args, token):
    stmts, part, out = [], '', b''
    for piece in sql.split(';'):
        part += piece + ';'
        if sqlite3.complete_statement(part):
            stmts, part = stmts + [part], ''
    stmts = [s for s in stmts + [part] if s.strip('; \r\n\t')]
    for n, stmt in enumerate(stmts):
        try:
            cur = db.execute(stmt, args)
            rows, desc = cur.fetchall(), cur.description or []
        except sqlite3.Error as e:
            body = struct.pack('<IBB', 50000, 1, 16) + text(e, 'H') + bytes(6)
            return out + b'\xaa' + struct.pack('<H', len(body)) + body + done(token, 2)
        kinds = [set(map(type, c)) - {type(None)} for c in zip(*rows)] or [set()] * len(desc)
        kinds = ['q' if k == {int} else 'd' if k and k <= {int, float} else 's' for k in kinds]
        if desc:
            out += b'\x81' + struct.pack('<H', len(desc)) + b''.join(
                b'\0\0\0\0\x01\0' + {'q': b'\x26\x08', 'd': b'\x6d\x08'}.get(f, NVARCHAR) + text(d[0]) for f, d in zip(kinds, desc))
        out += b''.join(b'\xd1' + b''.join(map(value, kinds, r)) for r in rows)
        out += done(token, (n + 1 < len(stmts)) | 0x10 * bool(desc or cur.rowcount >= 0), 0xc1 * bool(desc), max(cur.rowcount, len(rows)))
    return out or done(token, 0)


def params(d, i):
    args = []
    while i < len(d):
        name, i = d[i + 3:i + 1 + 2 * d[i]].decode('utf-16le'), i + 2 + 2 * d[i]
        if d[i] == 0xe7:
            n, i = struct.unpack('<H', d[i + 8:i + 10])[0], i + 10
            args.append((name, None if n == 0xffff else d[i:i + n].decode('utf-16le')))
        else:
            n, f, i = d[i + 2], 'd' if d[i] == 0x6d else ' Bh i   q'[d[i + 2]], i + 3
            args.append((name, struct.unpack('<' + f, d[i:i + n])[0] if n else None))
        i += n % 0xffff
    return args


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        data = b''
        while len(head := self.rfile.read(8)) == 8:
            data += self.rfile.read(int.from_bytes(head[2:4], 'big') - 8)
            if not head[1] & 1:
                continue
            kind, body, data, reply = head[0], data[int.from_bytes(data[:4], 'little'):], b'', b''
            if kind == 0x12:
                reply = b'\0\0\x0b\0\x06\x01\0\x11\0\x01\xff\x10\0\0\0\0\0\x02'
            elif kind == 0x10:
                reply = b'\xe3\x08\0\x07\x05' + NVARCHAR[3:] + b'\0\xad\x0a\0\x01\x74\0\0\x04\0\x10\0\0\0' + done(0xfd, 0)
            elif kind == 1:
                reply = run(body.decode('utf-16le'), {}, 0xfd)
            elif kind == 3:
                args = params(body, 6)
                reply = run(args[0][1], dict(args[2:]), 0xff) + done(0xfe, 0)
            for i in range(0, len(reply), 4000):
                chunk = reply[i:i + 4000]
                self.wfile.write(struct.pack('>BBHHBB', 4, i + 4000 >= len(reply), len(chunk) + 8, 0, 1, 0) + chunk)


socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Handler).serve_forever()
