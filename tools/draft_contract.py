#!/usr/bin/env python3
"""Drafts an I*Service contract from the public instance methods of the 007 service class that names it
(all its partial files), in 007_LanlavikPVCore/Lanlavik/<namespace as folders>/<Name>.cs, namespace of the class.
A service deriving from a sync base gets an empty contract deriving from ISyncService.
Usage: tools/draft_contract.py <IName>...   (prints what it wrote; read and shape each draft before committing)"""
import re, os, sys, glob

SRC = '007_LanlavikPVCore/src'
files = glob.glob(SRC + '/**/*.cs', recursive=True)
texts = {f: open(f, encoding='utf-8-sig', errors='replace').read() for f in files}

def strip_comments(t):
    t = re.sub(r'/\*.*?\*/', '', t, flags=re.S)
    return re.sub(r'//[^\n]*', '', t)

for iname in sys.argv[1:]:
    impl = [(f, m) for f, t in texts.items() if iname in t for m in re.finditer(r'\bclass\s+(\w+)\s*(?:<[^>{]*>)?\s*:([^{;]*?)\b' + iname + r'\b', t)]
    if not impl:
        print('no implementer:', iname); continue
    cls = impl[0][1].group(1)
    bases = impl[0][1].group(2)
    parts = [f for f, t in texts.items() if re.search(r'\bclass\s+' + cls + r'\b', t)]
    ns = re.search(r'namespace\s+([\w.]+)', texts[impl[0][0]]).group(1)
    usings = []
    for f in parts:
        for u in re.findall(r'^\s*using\s+([\w.]+)\s*;', texts[f], re.M):
            if u not in usings: usings.append(u)
    sync = re.search(r'\bSync\w*Base\b|\bSyncPCServiceBase\b|\bMobileServiceBase\b', bases) and iname.startswith('ISync')
    members = []
    if not sync:
        for f in parts:
            t = strip_comments(texts[f])
            for m in re.finditer(r'^[ \t]*public\s+(?!static|override|class|const|event|enum|interface|struct|abstract|partial|readonly|delegate|sealed)(?:virtual\s+)?([\w<>\[\],.? ]+?)\s+(\w+)\s*(<[^>()]*>)?\s*\(', t, re.M):
                ret, name, gen = m.group(1), m.group(2), m.group(3) or ''
                if name == cls: continue
                i = m.end(); depth = 1
                while depth:
                    depth += {'(': 1, ')': -1}.get(t[i], 0); i += 1
                params = re.sub(r'\s+', ' ', t[m.end():i - 1]).strip()
                rest = t[i:t.find('{', i)] if t.find('{', i) >= 0 else ''
                where = re.sub(r'\s+', ' ', rest).strip()
                where = ' ' + where if where.startswith('where') else ''
                sig = f'{ret} {name}{gen}({params}){where};'
                if sig not in members: members.append(sig)
    path = '007_LanlavikPVCore/Lanlavik/' + '/'.join(ns.split('.')[1:]) + '/' + iname + '.cs'
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'w') as o:
        if sync: usings = ['Lanlavik.PV.Sync']
        o.write(''.join(f'using {u};\n' for u in usings) + '\n')
        o.write(f'namespace {ns}\n{{\n    /// <summary>\n    /// Contrat du service {cls}\n    /// </summary>\n')
        o.write(f'    public interface {iname}' + (' : ISyncService' if sync else '') + '\n    {\n')
        o.write('\n'.join(f'        {s}\n' for s in members))
        o.write('    }\n}\n')
    print(path, len(members), 'methods', '(sync)' if sync else '')
