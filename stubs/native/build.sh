#!/bin/sh
# Builds the native stand-ins of stubs/native (each .c says at its top what it stands in for) into the
# folder given as $1, e.g. "$UTCEKACI_DIR", which LD_LIBRARY_PATH must include; Security.dll.config maps
# the Windows DLL names to them.
set -e
out=${1:?usage: build.sh OUTPUT_FOLDER}
src=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/libstandin_kernel32.so" "$src/standin_kernel32.c"
gcc -shared -fPIC -O2 -Wall -o "$out/libstandin_advapi32.so" "$src/standin_advapi32.c" -ldl
gcc -shared -fPIC -O2 -Wall -o "$out/libstandin_shell32.so" "$src/standin_shell32.c"
# libngp11v211 reads [PinCount] of the INI through the kernel32 stand-in, found beside it.
gcc -shared -fPIC -O2 -Wall -o "$out/libngp11v211.so" "$src/ngp11v211.c" \
    -L"$out" -lstandin_kernel32 -Wl,-rpath,'$ORIGIN' -ldl
# The key's PKCS#11 module: SoftHSM2's, linked, with the PIN retry counter; it reads the INI as libngp11v211 does.
module=${PKCS11_MODULE:-/usr/lib/softhsm/libsofthsm2.so}
gcc -shared -fPIC -O2 -Wall -o "$out/libstandin_token.so" "$src/standin_token.c" -Wl,--no-as-needed "$module" \
    -L"$out" -lstandin_kernel32 -Wl,-rpath,'$ORIGIN':"$(dirname "$module")" -ldl
