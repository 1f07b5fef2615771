#!/usr/bin/env python3
"""Writes one project file per numbered part (and its pending.props when missing) and the solution.
Run from the repository root: python3 tools/skeleton.py [--pend-all]"""
import os, sys, subprocess, uuid

# part folder -> (assembly, kind, references)
# kind: lib (net10.0), svc (net10.0 + implicit usings), web (Web SDK), wpf (net10.0-windows + WPF)
PARTS = {
    '001_LanlavikPVCommon': ('Lanlavik.PV.Common.Client', 'lib', ['002']),
    '002_LanlavikPVCommon': ('Lanlavik.PV.Common', 'lib', []),
    '003_LanlavikPVCommon': ('Lanlavik.PV.Common.Server', 'lib', ['002']),
    '004_LanlavikPVConsent': ('Lanlavik.PV.Consent', 'svc', ['022']),
    '005_LanlavikPVConsent': ('Lanlavik.PV.Consent.Api', 'web', ['004', '021', '022']),
    '006_LanlavikPVCore': ('Lanlavik.PV.Core.Rules', 'lib', ['002', '003', '020']),  # now compiled by 010's project
    '007_LanlavikPVCore': ('Lanlavik.PV.Core.Server', 'lib', ['002', '003', '006', '010', '023']),
    '008_LanlavikPVCore': ('Lanlavik.PV.Core', 'wpf', ['001', '002', '006', '007']),
    '009_LanlavikPVCore': ('Lanlavik.PV.Core.UnitTests', 'wpf', ['008']),
    '010_LanlavikPVEngine': ('Lanlavik.PV.Engine', 'lib', ['002', '003', '006']),
    '011_PV': ('PV.ExternalServices.Api.DataAccess', 'svc', ['012', '021', '022']),
    '012_LanlavikPVExternalServices': ('Lanlavik.PV.ExternalServices', 'svc', ['021', '022']),
    '013_PV': ('PV.GeofoliaConsent.Api.DataAccess', 'svc', ['014', '021', '022']),
    '014_LanlavikPVGeofoliaConsent': ('Lanlavik.PV.GeofoliaConsent', 'svc', ['021', '022']),
    '015_LanlavikPV': ('Lanlavik.PV.GeofoliaConsent.Api', 'web', ['013', '014', '021', '022']),
    '016_LanlavikPVParcelActivity': ('Lanlavik.PV.ParcelActivity', 'svc', ['021', '022']),
    '017_LanlavikPVParcelActivity': ('Lanlavik.PV.ParcelActivity.DataAccess', 'svc', ['003', '016', '022']),
    '018_LanlavikPVParcelActivityOrchestr': ('Lanlavik.PV.ParcelActivity.Orchestrator', 'web', ['021', '022']),
    '019_LanlavikPVParcelActivity': ('Lanlavik.PV.ParcelActivity.Api', 'web', ['016', '017', '021', '022']),
    '020_DALTARIXResLocalizedCoreCharacte': ('DALTARIX.Res.Localized.Core.Characteristic', 'lib', []),
    '021_LanlavikPVSharedInfrastructure': ('Lanlavik.PV.Shared.Infrastructure', 'svc', ['022']),
    '022_LanlavikPVShared': ('Lanlavik.PV.Shared', 'svc', []),
    '023_LanlavikPVSync': ('Lanlavik.PV.Sync', 'lib', ['002']),
}

def folder(num):
    return next(p for p in PARTS if p.startswith(num))

def project_path(part):
    return f'{part}/{PARTS[part][0]}.csproj'

def write_project(part):
    asm, kind, refs = PARTS[part]
    sdk = 'Microsoft.NET.Sdk.Web' if kind == 'web' else 'Microsoft.NET.Sdk'
    props = [f'<AssemblyName>{asm}</AssemblyName>', f'<RootNamespace>{asm}</RootNamespace>']
    if kind == 'wpf':
        props += ['<TargetFramework>net10.0-windows</TargetFramework>', '<UseWPF>true</UseWPF>',
                  '<EnableWindowsTargeting>true</EnableWindowsTargeting>']
    else:
        props += ['<TargetFramework>net10.0</TargetFramework>']
    props.append('<ImplicitUsings>%s</ImplicitUsings>' % ('enable' if kind in ('svc', 'web') else 'disable'))
    if kind == 'web':
        props.append('<OutputType>Library</OutputType>')
    lines = [f'<Project Sdk="{sdk}">', '  <PropertyGroup>'] + ['    ' + p for p in props] + ['  </PropertyGroup>']
    if refs:
        lines.append('  <ItemGroup>')
        for r in refs:
            other = folder(r)
            lines.append(f'    <ProjectReference Include="../{project_path(other)}" />')
        lines.append('  </ItemGroup>')
    lines += ['  <Import Project="pending.props" />', '</Project>', '']
    path = project_path(part)
    if not os.path.exists(path):
        open(path, 'w').write('\n'.join(lines))

def write_pending(part, pend_all):
    path = f'{part}/pending.props'
    if os.path.exists(path):
        return
    files = []
    if pend_all:
        for root, _, names in os.walk(f'{part}/src'):
            for n in sorted(names):
                if n.endswith('.cs') or n.endswith('.xaml'):
                    files.append(os.path.relpath(os.path.join(root, n), part))
    items = []
    for f in sorted(files):
        tag = 'Page' if f.endswith('.xaml') else 'Compile'
        items.append(f'    <{tag} Remove="{f}" />')
    body = ['<Project>', '  <!-- Files that do not compile yet; shrink as they come in. -->', '  <ItemGroup>'] + items + ['  </ItemGroup>', '</Project>', '']
    open(path, 'w').write('\n'.join(body))

if __name__ == '__main__':
    pend_all = '--pend-all' in sys.argv
    for part in PARTS:
        write_project(part)
        write_pending(part, pend_all)
