#!/usr/bin/env python3
# Stands in for Xamarin.Android's resource step: aapt makes R.java from Resources/, and this turns it into the
# C# Resource class (Jalnotec.Commerce.Droid.Resource) under the names the code uses.
# Usage: make_resource.py <project dir> <output Resource.cs>
import os
import re
import shutil
import subprocess
import sys
import tempfile

FRAMEWORK = os.environ.get('ANDROID_FRAMEWORK_RES', '/usr/share/android-framework-res/framework-res.apk')
NAMESPACE = 'Jalnotec.Commerce.Droid'
# R.java class name -> the nested class name in the C# Resource class.
CLASSES = {'anim': 'Animation', 'animator': 'Animator', 'array': 'Array', 'attr': 'Attribute', 'bool': 'Boolean',
           'color': 'Color', 'dimen': 'Dimension', 'drawable': 'Drawable', 'font': 'Font', 'id': 'Id',
           'integer': 'Integer', 'layout': 'Layout', 'menu': 'Menu', 'mipmap': 'Mipmap', 'plurals': 'Plurals',
           'raw': 'Raw', 'string': 'String', 'style': 'Style', 'xml': 'Xml'}


def copy_resources(source, target):
    """Copies source to target with lower-case file names; returns {type: {lower name: original name}}."""
    names = {}
    for folder in sorted(os.listdir(source)):
        if not os.path.isdir(os.path.join(source, folder)):
            continue
        kind = folder.split('-')[0]
        os.makedirs(os.path.join(target, folder))
        for file_name in sorted(os.listdir(os.path.join(source, folder))):
            lower = file_name.lower()
            shutil.copyfile(os.path.join(source, folder, file_name), os.path.join(target, folder, lower))
            if kind != 'values':
                stem, lower_stem = file_name.split('.')[0], lower.split('.')[0]
                known = names.setdefault(kind, {})
                if known.get(lower_stem, stem) != stem:
                    sys.exit('make_resource: %s/%s and %s differ only in case' % (folder, stem, known[lower_stem]))
                known[lower_stem] = stem
    return names


def lower_references(path, names):
    """Rewrites @type/Name references to file resources as @type/name inside one XML file."""
    def lower(match):
        kind, name = match.group(2), match.group(3)
        return match.group(1) + name.lower() if name.lower() in names.get(kind, {}) else match.group(0)
    with open(path, encoding='utf-8') as f:
        text = f.read()
    new_text = re.sub(r'(@\+?([a-z]+)/)([A-Za-z0-9_.]+)', lower, text)
    if new_text != text:
        with open(path, 'w', encoding='utf-8') as f:
            f.write(new_text)


def parse_r_java(path):
    """Returns [(class name, [(field, value)])] from aapt's R.java, skipping styleable arrays."""
    classes, current = [], None
    with open(path, encoding='utf-8') as f:
        for line in f:
            m = re.match(r'\s*public static final class (\w+) \{', line)
            if m:
                current = (m.group(1), [])
                classes.append(current)
                continue
            m = re.match(r'\s*public static final int (\w+)\s*=\s*(0x[0-9a-fA-F]+|\d+);', line)
            if m and current:
                current[1].append((m.group(1), m.group(2)))
    return classes


def main():
    project, output = sys.argv[1], sys.argv[2]
    work = tempfile.mkdtemp(prefix='resource_step_')
    try:
        res = os.path.join(work, 'res')
        names = copy_resources(os.path.join(project, 'Resources'), res)
        manifest = os.path.join(work, 'AndroidManifest.xml')
        shutil.copyfile(os.path.join(project, 'AndroidManifest.xml'), manifest)
        for folder, _, files in os.walk(res):
            for file_name in files:
                if file_name.endswith('.xml'):
                    lower_references(os.path.join(folder, file_name), names)
        lower_references(manifest, names)
        gen = os.path.join(work, 'gen')
        os.makedirs(gen)
        if subprocess.run(['aapt', 'package', '-f', '-m', '-J', gen, '-M', manifest, '-S', res, '-I', FRAMEWORK,
                           '--auto-add-overlay']).returncode != 0:
            sys.exit('make_resource: aapt failed')
        r_java = [os.path.join(d, f) for d, _, fs in os.walk(gen) for f in fs if f == 'R.java'][0]
        lines = ['// Made by stubs/Android/ResourceStep/make_resource.py from Resources/ (aapt\'s R.java); do not edit.',
                 'namespace %s' % NAMESPACE, '{', '    public partial class Resource', '    {']
        for r_class, fields in parse_r_java(r_java):
            if r_class not in CLASSES:
                continue
            lines += ['        public partial class %s' % CLASSES[r_class], '        {']
            originals = names.get(r_class, {})
            for field, value in fields:
                lines.append('            public const int %s = %s;' % (originals.get(field, field), value))
            lines += ['        }', '']
        lines[-1:] = ['    }', '}', '']
        os.makedirs(os.path.dirname(os.path.abspath(output)), exist_ok=True)
        with open(output, 'w', encoding='utf-8') as f:
            f.write('\n'.join(lines))
    finally:
        shutil.rmtree(work, ignore_errors=True)


if __name__ == '__main__':
    main()
