#!/usr/bin/env python3
"""Compiles a part with every pending file taken in and prints all its errors, those in method bodies included (the
compiler itself stops at the declarations while any declaration error is left). pending.props is put back as it was.
Usage: tools/probe_all.py <part folder> [path fragment...]   (e.g. 007_LanlavikPVCore src/Third/ FarmDal)
Only the errors in files whose path holds one of the fragments are printed (all errors without fragments)."""
import os, re, subprocess, sys

root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))


def compile_line(part):
    """The compiler's command line of the part with every pending file taken in (tools/probe_deps.py reads it too);
    pending.props is put back as it was."""
    os.chdir(root)
    proj = os.path.join(part, [f for f in os.listdir(part) if f.endswith('.csproj')][0])
    props = os.path.join(part, 'pending.props')
    kept = open(props).read()
    subprocess.run(['dotnet', 'build', proj, '-m:2', '-nologo', '-clp:NoSummary', '-v:q'], capture_output=True)  # the references
    try:
        open(props, 'w').write(''.join(l for l in kept.splitlines(keepends=True) if 'Compile Remove' not in l))
        log = subprocess.run(['dotnet', 'build', proj, '-nologo', '-v:n', '-p:BuildProjectReferences=false'],
                             capture_output=True, text=True).stdout
    finally:
        open(props, 'w').write(kept)
    return next(l for l in log.splitlines() if re.search(r'/csc(\.dll)? ', l) and '/out:' in l).strip()


if __name__ == '__main__':
    part, filters = sys.argv[1].rstrip('/'), sys.argv[2:]
    rsp = '/tmp/probe_all.%d.rsp' % os.getpid()
    open(rsp, 'w').write(compile_line(part))
    tool = os.path.join(root, 'tools', 'probe_all')
    out = '/tmp/probe_all_bin_' + os.path.basename(root)  # one per checkout: several may probe at once
    subprocess.run(['dotnet', 'build', tool, '-nologo', '-v:q', '-o', out], check=True, capture_output=True)
    subprocess.run(['dotnet', os.path.join(out, 'ProbeAll.dll'), rsp, os.path.join(root, part) + '/'] + filters)
    os.remove(rsp)
