#!/bin/bash
# Makes the stand-in for the USB key (a device these machines don't have), fresh each run:
#  - a SoftHSM2 token "ePass3000" (user PIN 12345678, SO PIN "rockey", the SO PIN the code uses for
#    VID_096E/PID_0401) holding a test RSA key pair and its certificate (CKA_ID 01);
#  - the same certificate and private key in Mono's CurrentUser\My store, which stands in for the
#    key's Windows CSP and so is emptied first (with the key pairs Mono keeps for it);
#  - the same again as the PFX file "$ProgramFiles/PRIDEVIO ESeal System/test.pfx";
#  - the vendor INI UTCEKACI and the USB device list "usbdevices" that the WMI stand-in answers from;
#  - the key's CSP registered as Windows has it (HKLM Cryptography\Defaults\Provider), in Mono's registry;
#  - the native stand-ins (kernel32 INI reading, ngp11v211 PIN tries, the key's PKCS#11 module with
#    its PIN retry counter) and the CryptoKit stand-in,
#    installed where the code loads it (HKCU\SOFTWARE\Braderex\ESealDaemon InstallPath);
#  - the SM2 key of the SKF stand-in (stubs/SKF) in $UTCEKACI_DIR/sm2: key pair, self-signed SM2/SM3
#    certificate and the same user PIN.
#  - empty placeholders of the Office interop DLLs that UTCOffice downloads into the system folder when
#    they are missing (Office here is the stand-in stubs/Office, in the library).
# Usage: bash stubs/key/make-key.sh   (then: . stubs/env.sh)
#        KEY=SM2 bash stubs/key/make-key.sh   the key made as an SM2 key: a Longmai GM3000 (VID_055C PID_E618, SO PIN
#        "admin", CSP "Longmai GM3000 for CFCA CSP V1.1", which the code routes to SKF, and logs in to through advapi32)
#        whose token certificate is the SM2 certificate of the SKF stand-in; the CSP store keeps the RSA certificate
#        and key (the SM2-RSA jobs sign the DN with it), the RSA key pair stays on the token.
#        CERT_DAYS=30 bash stubs/key/make-key.sh   the RSA certificate valid for 30 days (default 3650): a key whose
#        certificate is about to expire.
set -e
here="$(cd "$(dirname "$0")" && pwd)"; stubs="$(dirname "$here")"
. "$stubs/env.sh"
d="$UTCEKACI_DIR"; pin=12345678; sopin=rockey; label=ePass3000
vid=096E; pid=0401; csp="FT3000 CSP"; model=FT3000; name="飞天ePass3000"
[ "$KEY" = SM2 ] && { sopin=admin; vid=055C; pid=E618; csp="Longmai GM3000 for CFCA CSP V1.1"; model=GM3000; name="龙脉GM3000"; }
mkdir -p "$d"
rm -rf "$HOME/.config/.mono/certs/My" "$HOME/.config/.mono/keypairs"
rm -rf "$d/tokens" "$d/userpin.tries" && mkdir -p "$d/tokens"
printf 'directories.tokendir = %s/tokens\nobjectstore.backend = file\nlog.level = ERROR\n' "$d" > "$SOFTHSM2_CONF"
softhsm2-util --init-token --free --label "$label" --pin $pin --so-pin $sopin >/dev/null

# The SM2 key of the SKF stand-in.
mkdir -p "$d/sm2"
openssl ecparam -name SM2 -genkey -noout -out "$d/sm2/sm2.key"
openssl req -x509 -new -key "$d/sm2/sm2.key" -sm3 -sigopt "distid:1234567812345678" -days 3650 \
  -subj "/C=CN/O=示例公司/OU=测试部门/CN=示例公司SM2测试章" -utf8 \
  -addext "keyUsage=critical,digitalSignature,nonRepudiation" -outform der -out "$d/sm2/sm2.cer"
echo $pin > "$d/sm2/pin"

# Test key pair and certificate (a seal holder of the sample company). Mono's key store loses a private key one of
# whose numbers (D, DP, DQ, InverseQ) is shorter than the modulus calls for (a leading zero byte): such a key is made again.
until openssl req -x509 -newkey rsa:2048 -nodes -days "${CERT_DAYS:-3650}" -keyout "$d/key.pem" -out "$d/cert.pem" \
  -subj "/C=CN/O=示例公司/OU=测试部门/CN=示例公司测试章" -utf8 \
  -addext "keyUsage=critical,digitalSignature,nonRepudiation" 2>/dev/null &&
  openssl rsa -in "$d/key.pem" -noout -text 2>/dev/null | python3 -c '
import re, sys
n = {k: len(bytes.fromhex(re.sub(r"[\s:]", "", v)).lstrip(b"\0")) for k, v in re.findall(r"^(\w+):\s*\n((?:\s+[0-9a-f:]+\n)+)", sys.stdin.read(), re.M)}
sys.exit(n["privateExponent"] != n["modulus"] or any(n[k] != n["modulus"] // 2 for k in ("exponent1", "exponent2", "coefficient")))'
do :; done
openssl pkcs8 -topk8 -nocrypt -in "$d/key.pem" -out "$d/key.p8"
openssl x509 -in "$d/cert.pem" -outform der -out "$d/cert.der"
softhsm2-util --import "$d/key.p8" --token "$label" --label "$label" --id 01 --pin $pin >/dev/null
pkcs11-tool --module "$PKCS11_MODULE" --token-label "$label" --login --pin $pin \
  --write-object "$([ "$KEY" = SM2 ] && echo "$d/sm2/sm2.cer" || echo "$d/cert.der")" --type cert --id 01 --label "$label" >/dev/null
openssl pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 \
  -in "$d/cert.pem" -inkey "$d/key.pem" -passout pass:$pin -out "$d/key.pfx"
cp "$d/cert.der" "$d/cert.cer" && certmgr -add -c My "$d/cert.cer" >/dev/null
certmgr -importKey -c -p $pin My "$d/key.pfx" >/dev/null
# The same as the test.pfx that GetPdfStdSealDataByPfx reads from %ProgramFiles% (password as the code has it).
mkdir -p "$ProgramFiles/PRIDEVIO ESeal System"
openssl pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 \
  -in "$d/cert.pem" -inkey "$d/key.pem" -passout 'pass:<PFX_PASSWORD>' -out "$ProgramFiles/PRIDEVIO ESeal System/test.pfx"

# The key on the USB bus, its vendor PKCS#11 DLL (named as the code knows it) and the vendor INI.
ln -sf "$d/libstandin_token.so" "$d/ngp11v211.dll"   # SoftHSM2's module with a PIN retry counter (stubs/native)
# As Windows lists a CCID token: the USB device and the smart card device it brings (two instances, two WMI events).
printf '%s\n' "USB\\VID_$vid&PID_$pid\\5&1A2B3C4D&0&1|ePass3000|FT ePass3000 USB Key|usbccgp|OK|{36fc9e60-c465-11cf-8056-444553540000}" \
  'SWD\SCDEVICEENUM\1_FT_EPASS3000_0|ePass3000 Smart Card|Smart card|ScDeviceEnum|OK|{990a2bd7-e738-46c7-b26f-1cf8fb9f1391}' > "$d/usbdevices"
# [verInfo] UIList: the client's UI switches {"ToolUI":"1"} (the download centre tab), as the client reads them: RC4 under
# EnDeUtil's placeholder key, Base64.
cat > "$d/UTCEKACI" <<INI
[UTCHOST]
hostName=http://127.0.0.1:18080
[EKeyDriver]
vids=$vid
pids=$pid
[VID_$vid]
DLL_$pid=$d/ngp11v211.dll
CSP_$pid=$csp
Vendor=$model|$name
[PRIDEVIOAllEKey]
cnt=1
1={"1"}{"$model"}{"$name"}{"$d/ngp11v211.dll"}{"VID_$vid"}{"$csp"}{"PID_$pid"}
[Cert]
NeedSetCert=true
[UserSet]
UsingCert=1
[NSCfg]
ZOUS=示例公司
[PinCount]
max=10
[verInfo]
UIList={"tYw68bvaG/79t3L63YQ="}
INI
# The Office interop DLLs where UTCOffice looks for them (the system folder: under Mono, this one).
touch "$d/ICSharpCode.SharpZipLib.dll" "$d/Microsoft.Office.Interop.Word.dll" "$d/Microsoft.Office.Interop.Excel.dll" "$d/office.dll"

# Native stand-ins and the CryptoKit stand-in where the code loads it.
bash "$stubs/native/build.sh" "$d"
dotnet build "$stubs/CryptoKitLib/CryptoKitLib.csproj" -v q -nologo -o "$d/install/CryptoKit.CertEnrollment.Pro" >/dev/null
reg="$HOME/.mono/registry/CurrentUser/software/braderex/esealdaemon"; mkdir -p "$reg"
printf '<values>\n<value name="InstallPath"\ntype="string">%s</value>\n</values>' "$d/install" > "$reg/values.xml"
# The key's CSP as Windows registers it (HKLM ...\Cryptography\Defaults\Provider\<CSP> "Image Path"), in Mono's registry.
reg="/etc/mono/registry/LocalMachine/software/microsoft/cryptography/defaults/provider/${csp,,}"; mkdir -p "$reg"
printf '<values>\n<value name="Image Path"\ntype="string">%s</value>\n</values>' "$d/ngp11v211.dll" > "$reg/values.xml"
echo "stand-in key: $d (token $label, user PIN $pin)"
