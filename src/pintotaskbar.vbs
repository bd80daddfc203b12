' Pins ObdeVo.exe, which lies in this script's folder, to the taskbar. ObdeVo stores the shell's own
' text of the "Pin to taskbar" verb in the registry before it runs this script.
Option Explicit
Dim pinText, folderPath, verb
pinText = CreateObject("WScript.Shell").RegRead("HKCU\SOFTWARE\SOLVIMEX\BluetoothStack\V1.0\TruConnect\PinToTaskbar")
folderPath = CreateObject("Scripting.FileSystemObject").GetParentFolderName(WScript.ScriptFullName)
For Each verb In CreateObject("Shell.Application").Namespace(folderPath).ParseName("ObdeVo.exe").Verbs
    If verb.Name = pinText Then verb.DoIt
Next
