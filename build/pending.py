#!/usr/bin/env python3
# Rewrites the Pending group of Game.csproj: the files of the three parts that don't compile yet,
# each with its first error. It builds the stand-ins, then compiles every file not left out with
# ../shared/tools/allerrors.sh and takes out the files with errors until the rest compiles, and
# checks that with `dotnet build`; then the tests of pending classes wait in tests/Tests.csproj.
# usage: python3 build/pending.py
# `python3 build/pending.py --errors [FILE ...]` only prints every error of those files (default: all
# files not left out) against the stand-ins as they are built now, and changes nothing.
import glob, os, re, subprocess, sys, xml.sax.saxutils as sx

top = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
os.chdir(top)
proj = open('Game.csproj', encoding='utf-8').read()
left_out = set(re.findall(r'<LeftOut Include="([^"]+)"', proj))
refs = re.findall(r'<ProjectReference Include="([^"]+)"', proj)
only_errors = sys.argv[1:2] == ['--errors']
for r in [] if only_errors else refs:
    subprocess.run(['dotnet', 'build', '-nologo', '-v', 'q', r], check=True)
dlls = [os.path.join(os.path.dirname(r), 'bin/Debug/net48', os.path.splitext(os.path.basename(r))[0] + '.dll') for r in refs]
dlls = [d for d in dlls if os.path.exists(d)]
home = os.path.expanduser('~/.nuget/packages')
dlls += [home + '/litjson/0.19.0/lib/net48/LitJSON.dll', home + '/sharpziplib/1.4.2/lib/netstandard2.0/ICSharpCode.SharpZipLib.dll']
dlls += glob.glob(home + '/microsoft.netframework.referenceassemblies.net48/*/build/.NETFramework/v4.8/Facades/netstandard.dll')[:1]
files = sorted(f for d in ('001_Net/src', '002_part/src', '003_Crypt/src')
               for f in glob.glob(d + '/**/*.cs', recursive=True) if f not in left_out)
pending = {}
tool = '/tmp/allerrors-tool/out/allerrors.dll'
refdir = glob.glob(home + '/microsoft.netframework.referenceassemblies.net48/*/build/.NETFramework/v4.8')[0]
def allerrors(list_file):
    # the tool, once built by ../shared/tools/allerrors.sh, is called directly so that calls side by side don't rebuild it
    if os.path.exists(tool):
        return ['dotnet', tool, list_file, refdir] + dlls
    return ['bash', '../shared/tools/allerrors.sh', list_file] + dlls
if only_errors:
    open('/tmp/pending-files.%d.txt' % os.getpid(), 'w').write('\n'.join(os.path.join(top, f) for f in (sys.argv[2:] or files)) + '\n')
    subprocess.run(allerrors('/tmp/pending-files.%d.txt' % os.getpid()))
    sys.exit(0)

def errors(cmd):
    out = subprocess.run(cmd, capture_output=True, text=True).stdout
    found = {}
    for line in out.splitlines():
        m = re.match(r'(?:/work/[^ ]*?/)?(\d{3}_[^(]+\.cs)\(\d+(?:,\d+)?\): (?:error )?(CS\d+): (.*?)(?: \[.*\])?$', line.strip())
        if m:
            f = os.path.relpath(m.group(1)) if os.path.isabs(m.group(1)) else m.group(1)
            f = f[f.index(re.search(r'\d{3}_', f).group(0)):]
            found.setdefault(f, m.group(2) + ': ' + m.group(3))
    return found

while True:
    open('/tmp/pending-files.txt', 'w').write('\n'.join(os.path.join(top, f) for f in files) + '\n')
    found = errors(allerrors('/tmp/pending-files.txt'))
    if not found:
        break
    for f, e in found.items():
        pending[f] = e
    files = [f for f in files if f not in found]
    print(len(files), 'compile,', len(pending), 'pending', file=sys.stderr)

def settle(project, label, item, path, waiting):
    """Writes `waiting` into the project's item group `label`, builds the project, and adds the
    files the compiler still names (their path matched by `path`) until the build passes."""
    while True:
        body = ''.join('    <%s Include="%s" Reason=%s />\n' % (item, f, sx.quoteattr(waiting[f][:160])) for f in sorted(waiting))
        text = re.sub(r'(<ItemGroup Label="%s">\n).*?(  </ItemGroup>)' % label, lambda m: m.group(1) + body + m.group(2),
                      open(project, encoding='utf-8').read(), flags=re.S)
        open(project, 'w', encoding='utf-8').write(text)
        r = subprocess.run(['dotnet', 'build', '-nologo', '-v', 'q', project], capture_output=True, text=True)
        if r.returncode == 0:
            return
        found = {}
        for line in (r.stdout + r.stderr).splitlines():
            m = re.search(path + r'\(\d+,\d+\): error (CS\d+): (.*?) \[', line)
            if m:
                found.setdefault(m.group(1), m.group(2) + ': ' + m.group(3))
        if not found:
            sys.exit((r.stdout + r.stderr)[-3000:])
        waiting.update(found)

settle('Game.csproj', 'Pending', 'PendingFile', r'(\d{3}_\w+/src/[^(]+\.cs)', pending)
print(len([f for f in files if f not in pending]), 'compile,', len(pending), 'pending', file=sys.stderr)

# The tests of classes that are still pending wait in the PendingTests group of tests/Tests.csproj.
tests = {}
settle('tests/Tests.csproj', 'PendingTests', 'PendingTest', r'/tests/([^(]+\.cs)', tests)
print(len(tests), 'tests pending', file=sys.stderr)
