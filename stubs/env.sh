# Environment of the stand-ins (source it: . stubs/env.sh). The stand-in key lives in $UTCEKACI_DIR:
# the vendor INI "UTCEKACI", the USB device list "usbdevices" (the WMI stand-in reads it), the
# SoftHSM2 token, the native stand-in libraries (found through LD_LIBRARY_PATH) and ProgramFiles
# (test.pfx).
export UTCEKACI_DIR="${UTCEKACI_DIR:-/tmp/security-standin}"
export SOFTHSM2_CONF="$UTCEKACI_DIR/softhsm2.conf"
export PKCS11_MODULE="${PKCS11_MODULE:-/usr/lib/softhsm/libsofthsm2.so}"
case ":$LD_LIBRARY_PATH:" in *":$UTCEKACI_DIR:"*) ;; *) export LD_LIBRARY_PATH="$UTCEKACI_DIR${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}";; esac
export ProgramFiles="$UTCEKACI_DIR/ProgramFiles"
export MONO_IOMAP=all
export LC_ALL=C.UTF-8   # Mono writes its output in the locale's encoding: the seal names are Chinese
