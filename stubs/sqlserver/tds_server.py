#!/usr/bin/python3
"""Stand-in for SQL Server, which can't be had here: a TDS 7.4 server on 127.0.0.1 that hands
the SQL to PostgreSQL.

It takes any login, and the login's database picks the PostgreSQL database of that name. It
speaks no encryption, gives a Japanese collation (so varchar parameters come in code page 932),
runs SQL batches and sp_executesql calls, and answers with SQL Server's types. It rewrites only
the T-SQL that MideRia's statements use and PostgreSQL lacks: WITH(NOLOCK), [bracketed] names,
SELECT TOP n, ISNULL, and in the schemas the types that PostgreSQL names differently.

    tds_server.py                          serve on TDS_PORT (default 1433)
    tds_server.py --load DB FILE...        create database DB from the files when it is missing
"""
import datetime
import decimal
import os
import re
import socketserver
import struct
import sys

import psycopg2

EPOCH = datetime.datetime(1900, 1, 1)
# Japanese_CI_AS: LCID 0x0411 with case, kana and width ignored, Windows sort.
COLLATION = struct.pack("<I", 0x00D00411) + b"\x00"
CODE_PAGES = {0x0411: "cp932"}


# ---------------------------------------------------------------- T-SQL to PostgreSQL

SELECT_TOP = re.compile(r"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", re.I)


def top_to_limit(sql):
    """SELECT TOP n ... becomes SELECT ... LIMIT n, at the end of its own (sub)query."""
    match = SELECT_TOP.search(sql)
    while match:
        depth, end = 0, len(sql)
        for i in range(match.end(), len(sql)):
            if sql[i] == "(":
                depth += 1
            elif sql[i] == ")":
                if depth == 0:
                    end = i
                    break
                depth -= 1
        head = sql[:match.start()] + "SELECT " + sql[match.end():end].rstrip()
        sql = head + " LIMIT " + match.group(1) + sql[end:]
        match = SELECT_TOP.search(sql)
    return sql


def translate(sql):
    sql = re.sub(r"\bWITH\s*\(\s*NOLOCK\s*\)", "", sql, flags=re.I)
    sql = re.sub(r"\[([^\]]+)\]", r"\1", sql)
    sql = re.sub(r"\bISNULL\s*\(", "COALESCE(", sql, flags=re.I)
    sql = re.sub(r"\bN?VARCHAR\s*\(\s*MAX\s*\)", "text", sql, flags=re.I)
    sql = re.sub(r"\bNVARCHAR\b", "varchar", sql, flags=re.I)
    sql = re.sub(r"\bDATETIME\b", "timestamp", sql, flags=re.I)
    return top_to_limit(sql)


def run(connection, sql, params):
    """Runs one statement, @names standing for its parameters; returns (description, rows, rowcount)."""
    sql = translate(sql)
    if params:
        sql = re.sub(r"(?<!@)@(\w+)", lambda m: "%(" + m.group(1) + ")s" if m.group(1) in params else m.group(0),
                     sql.replace("%", "%%"))
    with connection.cursor() as cursor:
        cursor.execute(sql, params or None)
        if cursor.description is None:
            return None, [], cursor.rowcount
        return cursor.description, cursor.fetchall(), cursor.rowcount


# ---------------------------------------------------------------- reading requests

class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def plp(self):
        total = self.unpack("<Q")
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        chunks = []
        while True:
            size = self.unpack("<I")
            if size == 0:
                return b"".join(chunks)
            chunks.append(self.take(size))


def text(raw, collation):
    lcid = struct.unpack("<I", collation[:4])[0] & 0xFFFFF
    return raw.decode(CODE_PAGES.get(lcid, "cp1252"))


def read_value(r):
    """One RPC parameter value, after its TYPE_INFO."""
    kind = r.unpack("B")
    if kind in (0x26, 0x6F):                                # INTN, DATETIMN
        r.take(1)
        size = r.unpack("B")
        raw = r.take(size)
        if size == 0:
            return None
        if kind == 0x26:
            return int.from_bytes(raw, "little", signed=True)
        days, ticks = struct.unpack("<iI", raw)
        return EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
    if kind in (0x6A, 0x6C):                                # DECIMALN, NUMERICN
        r.take(2)
        scale = r.unpack("B")
        size = r.unpack("B")
        if size == 0:
            return None
        sign = r.unpack("B")
        number = int.from_bytes(r.take(size - 1), "little")
        return decimal.Decimal(number if sign else -number).scaleb(-scale)
    if kind in (0xA7, 0xAF, 0xE7, 0xEF):                    # (N)VARCHAR, (N)CHAR
        maxlen = r.unpack("<H")
        collation = r.take(5)
        if maxlen == 0xFFFF:
            raw = r.plp()
        else:
            size = r.unpack("<H")
            raw = None if size == 0xFFFF else r.take(size)
        if raw is None:
            return None
        return raw.decode("utf-16-le") if kind in (0xE7, 0xEF) else text(raw, collation)
    if kind in (0x23, 0x63):                                # TEXT, NTEXT
        r.take(4)
        collation = r.take(5)
        size = r.unpack("<i")
        if size == -1:
            return None
        raw = r.take(size)
        return raw.decode("utf-16-le") if kind == 0x63 else text(raw, collation)
    raise ValueError("parameter type 0x%02X is not supported" % kind)


def read_rpc(payload):
    """sp_executesql's statement and its named parameters."""
    r = Reader(payload, struct.unpack("<I", payload[:4])[0])
    size = r.unpack("<H")
    name = r.unpack("<H") if size == 0xFFFF else r.take(size * 2).decode("utf-16-le")
    if name not in (10, "sp_executesql"):
        raise ValueError("only sp_executesql is supported, not %s" % name)
    r.take(2)
    values = []
    while r.pos < len(payload):
        name = r.take(r.unpack("B") * 2).decode("utf-16-le")
        r.take(1)
        values.append((name.lstrip("@"), read_value(r)))
    return values[0][1], dict(values[2:])


# ---------------------------------------------------------------- writing responses

def b_varchar(value):
    raw = value.encode("utf-16-le")
    return struct.pack("B", len(raw) // 2) + raw


def us_varchar(value):
    raw = value.encode("utf-16-le")
    return struct.pack("<H", len(raw) // 2) + raw


def env_change(kind, new, old):
    body = struct.pack("B", kind) + new + old
    return b"\xE3" + struct.pack("<H", len(body)) + body


def done(token, status, count, command=0xC1):
    return struct.pack("<BHHQ", token, status | (0x10 if count >= 0 else 0), command, max(count, 0))


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + us_varchar(message[:4000]) + b_varchar("") + b_varchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body


def column(description, rows, index):
    """Column metadata and a value encoder in SQL Server's type for one PostgreSQL column."""
    col = description[index]
    oid = col.type_code
    if oid in (20, 21, 23):                                 # int8 stays bigint only as a table column
        size = 8 if oid == 20 and col.table_oid else 4
        return struct.pack("BB", 0x26, size), lambda v: struct.pack("B", size) + v.to_bytes(size, "little", signed=True)
    if oid == 1700:
        scale = col.scale
        if scale is None or scale > 38:                     # no typmod: a computed numeric
            scale = max([-row[index].as_tuple().exponent for row in rows if row[index] is not None] + [0])
        def encode(v):
            number = int(v.scaleb(scale).to_integral_value())
            return struct.pack("BB", 17, 1 if number >= 0 else 0) + abs(number).to_bytes(16, "little")
        return struct.pack("BBBB", 0x6A, 17, 38, scale), encode
    if oid in (1082, 1114, 1184):
        def encode(v):
            if not isinstance(v, datetime.datetime):
                v = datetime.datetime(v.year, v.month, v.day)
            delta = v.replace(tzinfo=None) - EPOCH
            ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
            return b"\x08" + struct.pack("<iI", delta.days, ticks)
        return struct.pack("BB", 0x6F, 8), encode
    def encode(v):
        raw = str(v)[:4000].encode("utf-16-le")
        return struct.pack("<H", len(raw)) + raw
    return struct.pack("<BH", 0xE7, 8000) + COLLATION, encode


def result_set(description, rows):
    columns = [column(description, rows, i) for i in range(len(description))]
    out = [b"\x81", struct.pack("<H", len(columns))]
    for (type_info, _), col in zip(columns, description):
        out += [struct.pack("<IH", 0, 0x0001), type_info, b_varchar(col.name)]
    nulls = {0x26: b"\x00", 0x6A: b"\x00", 0x6F: b"\x00", 0xE7: b"\xFF\xFF"}
    for row in rows:
        out.append(b"\xD1")
        for (type_info, encode), value in zip(columns, row):
            out.append(nulls[type_info[0]] if value is None else encode(value))
    return b"".join(out)


# ---------------------------------------------------------------- the connection

class Handler(socketserver.BaseRequestHandler):
    packet_size = 4096

    def receive(self):
        kind, chunks = None, []
        while True:
            header = self.read_exact(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            chunks.append(self.read_exact(length - 8))
            if status & 0x01:
                return kind, b"".join(chunks)

    def read_exact(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload, kind=0x04):
        step = self.packet_size - 8
        for i in range(0, max(len(payload), 1), step):
            chunk = payload[i:i + step]
            last = i + step >= len(payload)
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8, 0, 1, 0) + chunk)

    def handle(self):
        self.connection = None
        try:
            while True:
                kind, payload = self.receive()
                if kind is None:
                    return
                if kind == 0x12:
                    self.prelogin()
                elif kind == 0x10:
                    if not self.login(payload):
                        return
                elif kind == 0x01:
                    sql = payload[struct.unpack("<I", payload[:4])[0]:].decode("utf-16-le")
                    self.execute(sql, {}, rpc=False)
                elif kind == 0x03:
                    try:
                        sql, params = read_rpc(payload)
                    except Exception as e:
                        self.send(error(str(e)) + done(0xFE, 0x02, -1))
                        continue
                    self.execute(sql, params, rpc=True)
                elif kind == 0x06:
                    self.send(done(0xFD, 0x20, -1))
                else:
                    self.send(done(0xFD, 0, -1))
        finally:
            if self.connection is not None:
                self.connection.close()

    def prelogin(self):
        options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
        offset = len(options) * 5 + 1
        head, body = b"", b""
        for token, value in options:
            head += struct.pack(">BHH", token, offset + len(body), len(value))
            body += value
        self.send(head + b"\xFF" + body)

    def login(self, payload):
        self.packet_size = struct.unpack("<I", payload[8:12])[0]
        offset, count = struct.unpack("<HH", payload[68:72])
        database = payload[offset:offset + count * 2].decode("utf-16-le") or "postgres"
        try:
            self.connection = psycopg2.connect(dbname=database)
            self.connection.autocommit = True
        except psycopg2.Error as e:
            self.send(error("Cannot open database \"%s\": %s" % (database, e)) + done(0xFD, 0x02, -1))
            return False
        ack = struct.pack("B", 1) + bytes([0x74, 0, 0, 4]) + b_varchar("Microsoft SQL Server") + bytes([16, 0, 0, 0])
        self.send(env_change(1, b_varchar(database), b_varchar(""))
                  + env_change(7, struct.pack("B", 5) + COLLATION, b"\x00")
                  + env_change(4, b_varchar(str(self.packet_size)), b_varchar("4096"))
                  + b"\xAD" + struct.pack("<H", len(ack)) + ack
                  + done(0xFD, 0, -1))
        return True

    def execute(self, sql, params, rpc):
        try:
            description, rows, count = run(self.connection, sql, params)
            out = result_set(description, rows) if description else b""
            status = 0
        except Exception as e:
            out, status, count = error(str(e).strip()), 0x02, -1
        if rpc:
            self.send(out + done(0xFF, status, count) + b"\x79" + struct.pack("<i", 0) + done(0xFE, status, -1))
        else:
            self.send(out + done(0xFD, status, count))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def load(database, files):
    """Creates the database from the files when it is missing."""
    admin = psycopg2.connect(dbname="postgres")
    admin.autocommit = True
    with admin.cursor() as cursor:
        cursor.execute("SELECT 1 FROM pg_database WHERE datname = %s", (database,))
        if cursor.fetchone():
            return
        cursor.execute("CREATE DATABASE " + database + " ENCODING 'UTF8' LC_COLLATE 'C' LC_CTYPE 'C' TEMPLATE template0")
    connection = psycopg2.connect(dbname=database)
    with connection, connection.cursor() as cursor:
        for name in files:
            with open(name, encoding="utf-8") as f:
                cursor.execute(translate(f.read()))
    print("created database", database)


if __name__ == "__main__":
    if sys.argv[1:2] == ["--load"]:
        load(sys.argv[2], sys.argv[3:])
    else:
        Server(("127.0.0.1", int(os.environ.get("TDS_PORT", "1433"))), Handler).serve_forever()
