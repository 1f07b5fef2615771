#!/usr/bin/env python3
"""Drafts the members of a missing type from the way the code uses it (a starting point, read before use).
usage: draft_members.py Namespace Type [Base] [--dir DIR]... ; prints a class drafted from the member uses found."""
import re, sys, os, subprocess, collections
root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
args = sys.argv[1:]
dirs = []
while '--dir' in args:
    i = args.index('--dir'); dirs.append(args[i + 1]); del args[i:i + 2]
ns, T = args[0], args[1]
base = args[2] if len(args) > 2 else None
dirs = dirs or [os.path.join(root, d) for d in os.listdir(root) if d[:3].isdigit()]
files = subprocess.run(['grep', '-rlw', '--include=*.cs', T] + dirs, capture_output=True, text=True).stdout.split()
PARAM = [(r'CreateGuidTableParameter|CreateNListParameter', 'List<Guid>'), (r'CreateIntTableParameter', 'List<int>'),
         (r'CreateNullableGuidParameter', 'Guid?'), (r'CreateGuidParameter', 'Guid'), (r'CreateNullableIntParameter|CreateIntParameter', 'int?'),
         (r'CreateNullableDateParameter|CreateDateParameter', 'DateTime?'), (r'CreateNullableBoolParameter', 'bool?'), (r'CreateBoolParameter', 'bool'),
         (r'CreateStringParameter|CreateContainsStringParameter', 'string'), (r'CreateNullableDecimalParameter|CreateDecimalParameter', 'decimal?')]
types = collections.defaultdict(collections.Counter)
for f in files:
    if '/obj/' in f: continue
    s = open(f, encoding='utf-8-sig', errors='replace').read()
    names = set(re.findall(r'\b' + T + r'\??\s+(\w+)\s*[=,;)]', s)) | set(re.findall(r'\bvar\s+(\w+)\s*=\s*new\s+' + T + r'\b', s))
    for n in names:
        for m in re.finditer(r'\b' + n + r'\??\.(\w+)(\??\.\w+|\s*\(|\s*\[)?', s):
            mem, nxt = m.group(1), (m.group(2) or '')
            if nxt.startswith('('): continue
            pre = s[max(0, m.start() - 120):m.start()]
            t = None
            for pat, ty in PARAM:
                if re.search(r'(' + pat + r')\([^()]*$', pre): t = ty; break
            post = s[m.end():m.end() + 40]
            if t is None and re.match(r'\s*[!=]=\s*\(int\)', post): t = 'int'
            if t is None and re.match(r'\s*[!=]=\s*\(short\)', post): t = 'short'
            if t is None:
                if re.search(r'\.(HasValue|Value)$', nxt): t = 'nullable'
                elif re.search(r'\.(Count|Contains|Any|Add|Select|Where|Cast)$', nxt) or nxt.startswith('['): t = 'list'
            types[mem][t] += 1
        for m in re.finditer(r'new\s+' + T + r'\s*(\(\s*\))?\s*\{([^{}]*)\}', s):
            for a in re.findall(r'(\w+)\s*=[^=]', m.group(2)): types[a][None] += 0
def guess(name, c):
    known = [t for t in c if t and t not in ('nullable', 'list')]
    if known: return max(known, key=lambda t: c[t])
    if name.endswith('Ids'): return 'List<Guid>'
    if name.endswith('KindId') or name.endswith('StatusId'): return 'int'
    if name.endswith('Id'): return 'Guid?' if 'nullable' in c else 'Guid'
    if name.endswith('Date'): return 'DateTime?'
    if re.match(r'(Is|Has|Can|Show|With|Use)[A-Z]', name): return 'bool'
    if 'list' in c: return 'List<Guid>'
    return 'object'
print('using System;\nusing System.Collections.Generic;\n\nnamespace ' + ns + '\n{\n    public class ' + T + (' : ' + base if base else '') + '\n    {')
for mem in sorted(types):
    if (mem == 'UsedFields' and base) or mem[0].islower(): continue
    print('        public ' + guess(mem, types[mem]) + ' ' + mem + ' { get; set; }\n')
print('    }\n}')
