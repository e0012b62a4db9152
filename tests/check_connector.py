#!/usr/bin/env python3
"""Checks the window's wiring: the markup compiler's Connect for CollageWindow.xaml against the
hand-kept Connect switch in src/CollageWindow.Connect.cs.

The markup compiler numbers every named or evented element of CollageWindow.xaml in document
order and writes a Connect switch to obj/ (the build drops that file from compilation and uses
the hand-kept one instead). Both switches must agree case by case: the same ids, and in each case
the same statements (cast type, field, event and handler).

Run from anywhere after `dotnet build src/BrineRex.csproj -c Release`:
    python3 tests/check_connector.py [path/to/generated/CollageWindow.g.cs]
Exits 0 when they agree, 1 otherwise.
"""

import os
import re
import sys

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
HAND_FILE = os.path.join(ROOT, "src", "CollageWindow.Connect.cs")
DEFAULT_GENERATED = os.path.join(ROOT, "src", "obj", "Release", "net48", "CollageWindow.g.cs")

CONNECT_SIGNATURE = re.compile(r"IComponentConnector\.Connect\s*\(\s*int\s+connectionId\s*,\s*object\s+target\s*\)")
CASE_LABEL = re.compile(r"\bcase\s+(\d+)\s*:")


def strip_noise(text):
    """Drops #line/#pragma lines, // and /* */ comments and blank lines."""
    text = re.sub(r"/\*.*?\*/", "", text, flags=re.S)
    lines = []
    for line in text.splitlines():
        stripped = line.strip()
        if stripped.startswith("#"):
            continue
        comment = stripped.find("//")
        if comment >= 0:
            stripped = stripped[:comment].strip()
        if stripped:
            lines.append(stripped)
    return "\n".join(lines)


def switch_body(text, source):
    """Returns the text between the braces of the switch inside Connect."""
    match = CONNECT_SIGNATURE.search(text)
    if not match:
        raise ValueError("%s: no IComponentConnector.Connect(int connectionId, object target) found" % source)
    switch = re.compile(r"switch\s*\(\s*connectionId\s*\)").search(text, match.end())
    if not switch:
        raise ValueError("%s: no switch (connectionId) in Connect" % source)
    start = text.index("{", switch.end())
    depth = 0
    for position in range(start, len(text)):
        if text[position] == "{":
            depth += 1
        elif text[position] == "}":
            depth -= 1
            if depth == 0:
                return text[start + 1:position]
    raise ValueError("%s: the switch in Connect is not closed" % source)


def normalize(statement):
    """One statement in a comparable form: no spaces, no global:: or namespace prefix, no this.,
    the root's cast read as this, and no parentheses that only wrap a single name."""
    s = re.sub(r"\s+", "", statement)
    s = s.replace("global::", "")
    s = s.replace("((App.Printing.CollageWindow)(target))", "this")
    s = s.replace("App.Printing.", "")
    s = s.replace("((CollageWindow)(target))", "this")
    s = re.sub(r"\bthis\.", "", s)
    # (name) -> name, where the parentheses hold one dotted name and are not a cast or a call
    # argument list: a cast is followed by '(' or a name; a call has a name before '('.
    previous = None
    while previous != s:
        previous = s
        s = re.sub(r"(?<![\w>\]])\(([\w.]+)\)(?![\w(])", r"\1", s)
    return s


def read_cases(path):
    with open(path, encoding="utf-8-sig") as handle:
        text = handle.read()
    body = strip_noise(switch_body(strip_noise(text), path))
    cases = {}
    order = []
    labels = list(CASE_LABEL.finditer(body))
    for index, label in enumerate(labels):
        end = labels[index + 1].start() if index + 1 < len(labels) else len(body)
        number = int(label.group(1))
        if number in cases:
            raise ValueError("%s: case %d appears twice" % (path, number))
        statements = [normalize(part) for part in body[label.end():end].split(";")]
        cases[number] = [statement for statement in statements if statement]
        order.append(number)
    return cases, order


def main(argv):
    generated = argv[1] if len(argv) > 1 else DEFAULT_GENERATED
    if not os.path.isfile(generated):
        print("check_connector: FAIL - the markup compiler's connector %s is missing (build first: "
              "dotnet build src/BrineRex.csproj -c Release)" % generated)
        return 1
    try:
        hand, hand_order = read_cases(HAND_FILE)
        markup, markup_order = read_cases(generated)
    except ValueError as error:
        print("check_connector: FAIL - %s" % error)
        return 1

    differences = []
    for number in sorted(set(hand) | set(markup)):
        if number not in markup:
            differences.append("case %d: only in CollageWindow.Connect.cs: %s" % (number, "; ".join(hand[number])))
        elif number not in hand:
            differences.append("case %d: only in the XAML's connector: %s" % (number, "; ".join(markup[number])))
        elif hand[number] != markup[number]:
            differences.append("case %d differs:\n    CollageWindow.Connect.cs: %s\n    XAML connector:     %s"
                               % (number, "; ".join(hand[number]), "; ".join(markup[number])))
    if not differences and hand_order != markup_order:
        differences.append("the cases are in a different order")

    # One id out of step shifts every id after it, so only the first few are shown.
    for difference in differences[:8]:
        print(difference)
    if len(differences) > 8:
        print("... and %d more" % (len(differences) - 8))
    if differences:
        print("check_connector: FAIL - %d difference(s) between %s and %s"
              % (len(differences), os.path.relpath(HAND_FILE, ROOT), generated))
        return 1
    print("check_connector: PASS - %d connections (ids %d-%d) in CollageWindow.xaml match CollageWindow.Connect.cs"
          % (len(hand), min(hand), max(hand)))
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv))
