#!/usr/bin/env python3
"""Drafting aid: lists, for each type name matching a pattern, the members the code of a folder sets or reads
(object initializers, assignments through typed locals, casts, As<T>()), with the right-hand sides seen.
Usage: draft_printing_members.py <folder> <type-name regex>"""
import re, sys, os, collections

root, pat = sys.argv[1], sys.argv[2]
src = {}
for d, _, fs in os.walk(root):
    for f in fs:
        if f.endswith('.cs'):
            p = os.path.join(d, f)
            src[p] = open(p, encoding='utf-8', errors='replace').read()

members = collections.defaultdict(lambda: collections.defaultdict(set))
tname = r'(?:[\w.]+\.)?(' + pat + r')\b'

def split_top(s):
    out, depth, cur = [], 0, ''
    for ch in s:
        if ch in '({[<': depth += 1
        if ch in ')}]>': depth -= 1
        if ch == ',' and depth == 0:
            out.append(cur); cur = ''
        else:
            cur += ch
    out.append(cur)
    return out

for p, t in src.items():
    t2 = re.sub(r'//.*', '', t)
    for m in re.finditer(r'new\s+' + tname + r'\s*(?:\(\s*\))?\s*\{', t2):
        i, depth = m.end(), 1
        while depth and i < len(t2):
            depth += {'{': 1, '}': -1}.get(t2[i], 0); i += 1
        for part in split_top(t2[m.end():i - 1]):
            mm = re.match(r'\s*(\w+)\s*=\s*(.*)', part, re.S)
            if mm:
                members[m.group(1)][mm.group(1)].add(' '.join(mm.group(2).split()))
    decls = []
    for m in re.finditer(tname + r'\s+(\w+)\s*[=;,)]', t2):
        decls.append((m.end(), m.group(2), m.group(1)))
    for m in re.finditer(r'var\s+(\w+)\s*=\s*(?:new\s+|\(\s*)' + tname, t2):
        decls.append((m.end(), m.group(1), m.group(2)))
    for m in re.finditer(r'\b(\w+)\s*=\s*(?:new\s+|\(\s*)' + tname, t2):
        decls.append((m.end(), m.group(1), m.group(2)))
    decls.sort()
    for i, (pos, v, n) in enumerate(decls):
        # a typed name holds until the next declaration of the same name
        end = next((q for q, w, _ in decls[i + 1:] if w == v), len(t2))
        for m in re.finditer(r'\b' + v + r'\.(\w+)(\s*=(?!=)\s*([^;]*))?', t2[pos:end]):
            members[n][m.group(1)].add(' '.join((m.group(3) or '<read>').split()))
    for m in re.finditer(r'\(\s*\(\s*' + tname + r'\s*\)\s*[\w.]+\s*\)\.(\w+)', t2):
        members[m.group(1)][m.group(2)].add('<read>')
    for m in re.finditer(r'\.As<' + tname + r'>\(\)\.(\w+)', t2):
        members[m.group(1)][m.group(2)].add('<read>')

for n in sorted(members):
    print(n)
    for k in sorted(members[n]):
        print('   ', k, ' | ', ' ;; '.join(sorted(members[n][k]))[:200])
