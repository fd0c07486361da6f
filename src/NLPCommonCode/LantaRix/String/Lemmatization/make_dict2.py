#!/usr/bin/env python3
"""Builds dict2.fsa.gz, the lemmatizer's dictionary, from the word list dict2.txt.

Each line of the list is "wordform lemma MSD". Every line gives two stored paths, in UTF-8:
"wordform>CODE MSD" and "lemma<CODE MSD", where CODE rewrites the key word into the other
one as FSALemmatization.DecodeWord reads it. The paths are stored as a trie in the format
that FSADictionaryUnsafe and FSADictionary read.

Run: python3 make_dict2.py  (beside dict2.txt; writes dict2.fsa.gz there)
"""
import gzip
import os
import struct

SIGNATURE = -174009913


def code(key, other):
    """[A+add1][add1 prefix bytes][A+sub1][A+sub2][suffix bytes]: other is the prefix, then
    key without its first sub1 and last sub2 bytes, then the suffix."""
    best = (0, 0, 0, 0)  # kept length, add1, sub1, sub2
    for sub1 in range(len(key)):
        for add1 in range(len(other)):
            m = 0
            while sub1 + m < len(key) and add1 + m < len(other) and key[sub1 + m] == other[add1 + m]:
                m += 1
            if m > best[0]:
                best = (m, add1, sub1, len(key) - sub1 - m)
    m, add1, sub1, sub2 = best
    if m == 0:
        sub2 = len(key)
    return bytes([65 + add1]) + other[:add1] + bytes([65 + sub1, 65 + sub2]) + other[add1 + m:]


def paths(lines):
    result = set()
    for line in lines:
        parts = line.split()
        if not parts:
            continue
        form, lemma, msd = (p.encode("utf-8") for p in parts)
        result.add(form + b">" + code(form, lemma) + b" " + msd)
        result.add(lemma + b"<" + code(lemma, form) + b" " + msd)
    return sorted(result)


def build(all_paths):
    # A state is a dict: label byte -> [target state or None, ends a path].
    root = {}
    for path in all_paths:
        state = root
        for i, label in enumerate(path):
            arc = state.setdefault(label, [None, False])
            if i == len(path) - 1:
                arc[1] = True
            else:
                if arc[0] is None:
                    arc[0] = {}
                state = arc[0]

    # States in breadth-first order, the root first at offset 0.
    order, offsets, size = [root], {}, 0
    for state in order:
        offsets[id(state)] = size
        size += 4 * len(state)
        order.extend(arc[0] for _, arc in sorted(state.items()) if arc[0] is not None)
    if size >= 1 << 24:
        raise ValueError("dictionary too large")

    data = bytearray()
    for state in order:
        labels = sorted(state)
        for n, label in enumerate(labels):
            target, final = state[label]
            to = offsets[id(target)] // 4 if target is not None else 0
            flags = (128 if final else 0) | (64 if n == len(labels) - 1 else 0)
            data += bytes([label, flags | (to >> 16), (to >> 8) & 255, to & 255])
    return bytes(data)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    with open(os.path.join(here, "dict2.txt"), encoding="utf-8") as f:
        all_paths = paths(f)
    data = build(all_paths)
    max_depth = max(len(p) for p in all_paths) + 1
    content = struct.pack("<ii", SIGNATURE, len(data)) + data + struct.pack("<i", max_depth)
    with open(os.path.join(here, "dict2.fsa.gz"), "wb") as f:
        with gzip.GzipFile(filename="", mode="wb", fileobj=f, mtime=0) as gz:
            gz.write(content)
    print("%d paths, %d bytes of states, max depth %d" % (len(all_paths), len(data), max_depth))


if __name__ == "__main__":
    main()
