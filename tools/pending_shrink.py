#!/usr/bin/env python3
"""Brings files of a part out of pending.props where they compile: takes every pending file under the given
src/ prefixes out, builds, puts back the files the compiler reports errors in, and repeats until the build is clean.
Usage: tools/pending_shrink.py <part folder> <src prefix>...   (e.g. 010_LanlavikPVEngine src/Economic/)"""
import re, subprocess, sys, os

part, prefixes = sys.argv[1], sys.argv[2:]
props = os.path.join(part, 'pending.props')
projs = [f for f in os.listdir(part) if f.endswith('.csproj')]
# 006 has no project of its own: 010's compiles it, and its pending entries start with ../006_LanlavikPVCore/
proj = os.path.join(part, projs[0]) if projs else '010_LanlavikPVEngine/Lanlavik.PV.Engine.csproj'
entry_prefix = '' if projs else '../' + part.rstrip('/') + '/'
lines = open(props).read().splitlines(keepends=True)
entry = re.compile(r'\s*<Compile Remove="([^"]+)" />')
candidates = [m.group(1) for l in lines if (m := entry.match(l)) and any(m.group(1).startswith(p) for p in prefixes)]
out = set(candidates)
while True:
    kept = [l for l in lines if not ((m := entry.match(l)) and m.group(1) in out)]
    open(props, 'w').write(''.join(kept))
    r = subprocess.run(['dotnet', 'build', proj, '-nologo', '-clp:NoSummary'], capture_output=True, text=True)
    bad = set()
    for l in r.stdout.splitlines():
        m = re.search(r'/' + re.escape(part) + r'/(src/[^(]+)\(\d+,\d+\): error', l)
        if m:
            bad.add(entry_prefix + m.group(1))
    errors = [l for l in r.stdout.splitlines() if ': error' in l]
    if not errors:
        break
    if not bad & out:
        print('errors outside the candidates:', *errors[:10], sep='\n')
        break
    out -= bad
    print(f'{len(out)} in, {len(bad)} put back', flush=True)
print('in:', *sorted(out), sep='\n  ')
