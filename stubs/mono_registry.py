# Helper of the stand-ins msiexec.exe, sc.exe and net.exe: reads and writes HKEY_LOCAL_MACHINE where
# Mono keeps it, so that Microsoft.Win32.Registry in the program sees the same keys. Mono stores each
# key as a folder (its path in lower case) under $MONO_REGISTRY_PATH/LocalMachine, or
# /etc/mono/registry/LocalMachine, with its values in values.xml.
import os
import shutil
import xml.etree.ElementTree as ET

ROOT = os.path.join(os.environ.get('MONO_REGISTRY_PATH', '/etc/mono/registry'), 'LocalMachine')


def key_dir(path):
    return os.path.join(ROOT, *path.lower().split('\\'))


def read(path):
    """The values of a key as a dict of strings, or None when the key does not exist."""
    folder = key_dir(path)
    if not os.path.isdir(folder):
        return None
    values_file = os.path.join(folder, 'values.xml')
    if not os.path.exists(values_file):
        return {}
    return {v.get('name'): v.text or '' for v in ET.parse(values_file).getroot()}


def write(path, values):
    """Creates or replaces a key with these values (int values as DWORD, others as strings)."""
    folder = key_dir(path)
    os.makedirs(folder, exist_ok=True)
    root = ET.Element('values')
    for name, value in values.items():
        element = ET.SubElement(root, 'value', name=name, type='int' if isinstance(value, int) else 'string')
        element.text = str(value)
    ET.ElementTree(root).write(os.path.join(folder, 'values.xml'))


def delete(path):
    shutil.rmtree(key_dir(path))
