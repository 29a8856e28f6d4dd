#!/usr/bin/env python3
"""Turn the readable tweak data sources into the UBJSON files the game loads.

Every Assets/StreamingAssets/Config-src/<Category>/<id>.json becomes
Assets/StreamingAssets/Config/<Category>/<id>.bytes, and Config/TypeMap.json is written listing,
per category, its files (the categories named in Config-src/TypeMap.json are always listed, even
with no files). Run from anywhere: python3 tools/json2ubjson.py [--check]
With --check nothing is written; it fails when a .bytes file or the type map is out of date.

UBJSON (draft 12) as the game's decoder reads it: integers use the smallest of i/U/I/l/L,
other numbers D (float64), strings S, true/false T/F, null Z, containers without counts.
"""
import json
import os
import struct
import sys

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
SRC = os.path.join(ROOT, "Assets", "StreamingAssets", "Config-src")
OUT = os.path.join(ROOT, "Assets", "StreamingAssets", "Config")


def encode_int(value):
    if -128 <= value <= 127:
        return b"i" + struct.pack(">b", value)
    if 0 <= value <= 255:
        return b"U" + struct.pack(">B", value)
    if -32768 <= value <= 32767:
        return b"I" + struct.pack(">h", value)
    if -2**31 <= value < 2**31:
        return b"l" + struct.pack(">i", value)
    if -2**63 <= value < 2**63:
        return b"L" + struct.pack(">q", value)
    raise ValueError("integer out of range: %d" % value)


def encode_length(length):
    return encode_int(length)


def encode_string_body(text):
    data = text.encode("utf-8")
    return encode_length(len(data)) + data


def encode(value):
    if value is None:
        return b"Z"
    if value is True:
        return b"T"
    if value is False:
        return b"F"
    if isinstance(value, int):
        return encode_int(value)
    if isinstance(value, float):
        return b"D" + struct.pack(">d", value)
    if isinstance(value, str):
        return b"S" + encode_string_body(value)
    if isinstance(value, list):
        return b"[" + b"".join(encode(item) for item in value) + b"]"
    if isinstance(value, dict):
        parts = [b"{"]
        for key, item in value.items():
            parts.append(encode_string_body(str(key)))
            parts.append(encode(item))
        parts.append(b"}")
        return b"".join(parts)
    raise TypeError("cannot encode %r" % (value,))


def main(argv):
    check = "--check" in argv
    type_map_path = os.path.join(SRC, "TypeMap.json")
    type_map = {}
    if os.path.exists(type_map_path):
        with open(type_map_path, encoding="utf-8") as f:
            type_map = {key: list(files) for key, files in json.load(f).items()}

    stale = []
    count = 0
    for category in sorted(os.listdir(SRC)):
        folder = os.path.join(SRC, category)
        if not os.path.isdir(folder):
            continue
        files = type_map.setdefault(category, [])
        for name in sorted(os.listdir(folder)):
            if not name.endswith(".json"):
                continue
            uid = name[:-len(".json")]
            if uid not in files:
                files.append(uid)
            with open(os.path.join(folder, name), encoding="utf-8") as f:
                data = json.load(f)
            encoded = encode(data)
            target = os.path.join(OUT, category, uid + ".bytes")
            count += 1
            old = None
            if os.path.exists(target):
                with open(target, "rb") as f:
                    old = f.read()
            if old == encoded:
                continue
            if check:
                stale.append(target)
                continue
            os.makedirs(os.path.dirname(target), exist_ok=True)
            with open(target, "wb") as f:
                f.write(encoded)

    type_map_text = json.dumps(dict(sorted(type_map.items())), indent=2) + "\n"
    type_map_out = os.path.join(OUT, "TypeMap.json")
    old_text = None
    if os.path.exists(type_map_out):
        with open(type_map_out, encoding="utf-8") as f:
            old_text = f.read()
    if old_text != type_map_text:
        if check:
            stale.append(type_map_out)
        else:
            os.makedirs(OUT, exist_ok=True)
            with open(type_map_out, "w", encoding="utf-8") as f:
                f.write(type_map_text)

    if check and stale:
        print("out of date (run tools/json2ubjson.py):")
        for path in stale:
            print("  " + os.path.relpath(path, ROOT))
        return 1
    print("%d tweak files %s" % (count, "up to date" if check else "written"))
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
