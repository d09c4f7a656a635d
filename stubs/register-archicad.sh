#!/usr/bin/env bash
# Stand-in for the installer of the CAD program (ArchiCAD), a host program that is not rebuilt here.
# It registers each version named on its command line in the current user's Mono registry, as that
# installer does on Windows: the key HKCU\SOFTWARE\Graphisoft\ArchiCAD\<name>, whose default value is
# the path of the program's file. It writes nothing but those keys.
#   bash stubs/register-archicad.sh "ArchiCAD 13 INT" "ArchiCAD 13 HUN" "ArchiCAD 12 GER"
# Mono opens a key by its lower-cased name but lists the folders as they stand, so each key is kept
# in a lower-case folder with a link beside it that bears the name in its own case.
set -e
root="$HOME/.mono/registry/CurrentUser/software/graphisoft/archicad"
for name in "$@"; do
  folder="${name,,}"
  mkdir -p "$root/$folder"
  printf '<values>\n<value name=""\ntype="string">C:\\Program Files\\Graphisoft\\%s\\ArchiCAD.exe</value>\n</values>\n' \
    "$name" > "$root/$folder/values.xml"
  [ "$folder" = "$name" ] || ln -sfn "$folder" "$root/$name"
done
