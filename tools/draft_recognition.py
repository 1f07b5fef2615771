#!/usr/bin/env python3
"""Drafts the *Recognition types of Lanlavik.PV.Common.Import that 007 src/Import names and no part defines:
one file each in 002_LanlavikPVCommon/src/Import, a RecognitionBase subclass with the BusinessId the recognition
fills (the label, association id and state live on RecognitionBase). Members past those are added by hand from
the compiler's errors. Usage: tools/draft_recognition.py Name...  (skips a name a file already defines)"""
import os, sys

folder = '002_LanlavikPVCommon/src/Import'
for name in sys.argv[1:]:
    path = os.path.join(folder, name + '.cs')
    if os.path.exists(path):
        continue
    label = name[:-len('Recognition')]
    open(path, 'w').write(f'''using System;

namespace Lanlavik.PV.Common.Import
{{
    /// <summary>An imported {label} label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class {name} : RecognitionBase
    {{
        public Guid? BusinessId {{ get; set; }}
    }}
}}
''')
    print(path)
