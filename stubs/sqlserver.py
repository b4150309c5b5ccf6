# SQL Server stand-in (SQL Server can't be had here): serves the TDS that System.Data.SqlClient sends
# for ConnStr's calls on 127.0.0.1:1433 and runs each statement in SQLite (FILE). A stored procedure P
# is a view with an INSTEAD OF INSERT trigger: P with @a runs INSERT INTO P (a) VALUES (@a).
# Usage: python3 stubs/sqlserver.py FILE
import socket, sqlite3, struct, sys, threading

COLL = b'\x09\x04\xd0\x00\x34'
u = lambda s: s.encode('utf-16-le')
done = lambda status, count: struct.pack('<BHHQ', 0xFD, status, 0, count)
token = lambda kind, body: struct.pack('<BH', kind, len(body)) + body
LOGIN = (token(0xAD, b'\x01\x74\0\0\x04\0\x0f\0\0\0')
	+ token(0xE3, b'\x07\x05' + COLL + b'\0') + done(0, 0))
PRELOGIN = b'\0\0\x0b\0\x06\x01\0\x11\0\x01\xff\x0f' + bytes(5) + b'\x02'

def send(c, data):
	for i in range(0, len(data), 4000):
		part = data[i:i + 4000]
		c.sendall(struct.pack('>BBHI', 4, i + 4000 >= len(data), len(part) + 8, 1) + part)

def receive(f):
	data = b''
	while True:
		head = f.read(8)
		if len(head) < 8:
			raise EOFError
		data += f.read(struct.unpack('>H', head[2:4])[0] - 8)
		if head[1] & 1:
			return head[0], data

def params(d, i):
	found = []
	while i < len(d):
		name, kind = d[i + 3:i + 1 + 2 * d[i]].decode('utf-16-le'), d[i + 2 + 2 * d[i]]
		i += 2 + 2 * d[i]
		if kind == 0xE7:
			length, = struct.unpack_from('<H', d, i + 8)
			value = None if length == 0xFFFF else d[i + 10:i + 10 + length].decode('utf-16-le')
			i += 10 + (0 if value is None else length)
		else:
			length, raw = d[i + 2], d[i + 3:i + 3 + d[i + 2]]
			value = (None if not length else struct.unpack('<d', raw)[0] if kind == 0x6D
				else int.from_bytes(raw, 'little', signed=True))
			i += 3 + length
		found.append((name, value))
	return found

def query(d, kind):
	i, = struct.unpack_from('<I', d)
	if kind == 1:
		return d[i:].decode('utf-16-le'), {}
	n, = struct.unpack_from('<H', d, i)
	p = params(d, i + 6 if n == 0xFFFF else i + 4 + 2 * n)
	args = dict(p)
	if n == 0xFFFF:
		return p[0][1], args
	proc = d[i + 2:i + 2 + 2 * n].decode('utf-16-le')
	return 'INSERT INTO %s (%s) VALUES (@%s)' % (proc, ', '.join(args), ', @'.join(args)), args

def text(s):
	b = u(str(s))
	return b'\xff\xff' if s is None else struct.pack('<H', len(b)) + b

def rows(cur):
	out = struct.pack('<BH', 0x81, len(cur.description))
	for col in cur.description:
		out += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLL + bytes([len(col[0])]) + u(col[0])
	found = cur.fetchall()
	return out + b''.join(b'\xd1' + b''.join(map(text, row)) for row in found) + done(0x10, len(found))

def serve(c, db):
	f, con = c.makefile('rb'), sqlite3.connect(db, isolation_level=None)
	try:
		while True:
			kind, d = receive(f)
			if kind in (0x10, 0x12):
				send(c, LOGIN if kind == 0x10 else PRELOGIN)
				continue
			try:
				cur = con.execute(*query(d, kind))
				send(c, rows(cur) if cur.description else done(0x10, max(cur.rowcount, 0)))
			except sqlite3.Error as e:
				body = struct.pack('<IBBH', 50000, 1, 16, len(str(e))) + u(str(e)) + bytes(6)
				send(c, token(0xAA, body) + done(2, 0))
	except (EOFError, OSError):
		pass

server = socket.create_server(('127.0.0.1', 1433))
while True:
	client, _ = server.accept()
	threading.Thread(target=serve, args=(client, sys.argv[1]), daemon=True).start()
