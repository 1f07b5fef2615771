#!/usr/bin/env python3
"""With every pending file of a part taken in, finds which pending files can come in together and what holds the others:
a file can come in when neither it nor any pending file it uses (transitively) has an error of its own. For each file
given, prints the pending files with errors it reaches, with the path through which it reaches them. pending.props is
put back as it was.
Usage: tools/probe_deps.py <part folder> [pending file...]   (e.g. 008_LanlavikPVCore src/UIEntityForm/PVModule.cs)
Without files: prints the pending files that can come in now."""
import collections, os, re, subprocess, sys
from probe_all import compile_line, root

part, targets = sys.argv[1].rstrip('/'), sys.argv[2:]
kept = open(os.path.join(root, part, 'pending.props')).read()
pending = re.findall(r'<Compile Remove="([^"]+)"', kept)
work = '/tmp/probe_deps_' + os.path.basename(root)
os.makedirs(work, exist_ok=True)
open(os.path.join(work, 'pending.txt'), 'w').write('\n'.join(pending) + '\n')
rsp = os.path.join(work, 'all.rsp')
open(rsp, 'w').write(compile_line(part))
subprocess.run(['dotnet', 'build', os.path.join(root, 'tools', 'probe_deps'), '-nologo', '-v:q', '-o', os.path.join(work, 'bin')],
               check=True, capture_output=True)
base = os.path.join(root, part) + '/'
subprocess.run(['dotnet', os.path.join(work, 'bin', 'ProbeDeps.dll'), rsp, base, os.path.join(work, 'pending.txt'), work], check=True)
deps, errs = collections.defaultdict(set), collections.defaultdict(list)
for l in open(os.path.join(work, 'deps.tsv')):
    a, b = l.rstrip('\n').split('\t')
    deps[a[len(base):]].add(b[len(base):])
for l in open(os.path.join(work, 'errors.tsv')):
    a, b = l.rstrip('\n').split('\t', 1)
    errs[a[len(base):]].append(b.split(': error ')[-1])
bad = {p for p in pending if errs.get(p)}
changed = True
while changed:
    changed = False
    for p in pending:
        if p not in bad and deps[p] & bad:
            bad.add(p)
            changed = True
if not targets:
    print(*[p for p in pending if p not in bad], sep='\n')
for t in targets:
    via = {t: None}
    todo = [t]
    while todo:
        x = todo.pop()
        for d in deps[x]:
            if d not in via:
                via[d] = x
                todo.append(d)
    held = sorted((p for p in via if errs.get(p)), key=lambda p: len(errs[p]))
    print(f'{t}: reaches {len(via) - 1} pending files, {len(held)} with errors of their own')
    for p in held:
        path, x = [], via[p]
        while x:
            path.append(os.path.basename(x))
            x = via[x]
        print(f'  {len(errs[p])} {p} <- ' + ' <- '.join(path[:5]) + f'\n      {errs[p][0][:200]}')
