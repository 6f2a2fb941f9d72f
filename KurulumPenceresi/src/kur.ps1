# NORVABEX Nesting - kurulum betigi. The setup wizard unpacks its package and runs this script
# from the package root, in Windows PowerShell 5.1 (PowerShell 7 works as well). Everything it
# prints is ASCII: the wizard reads "[n/6]" as progress, the folder from the "Klasor" line, and
# the UYARI/DURDURULDU blocks (error lines indented by three spaces).
# Exit codes: 0 installed, 2 installed but the program did not start, 1 stopped.
param([switch]$Tasinabilir)

$ErrorActionPreference = 'Stop'

function Bildir([string]$baslik, $hata)
{
    Write-Output $baslik
    foreach ($satir in ("" + $hata.Exception.Message) -split "`r?`n") { Write-Output ("   " + $satir) }
}

$adim = 'Kurulum yeri belirlenemedi.'
try
{
    # Administrators install to the system drive, everyone else under LocalApplicationData.
    if ($Tasinabilir) { $kok = [Environment]::GetFolderPath('LocalApplicationData') } else { $kok = $env:SystemDrive }
    $klasor = Join-Path $kok 'NORVABEX-Nesting'
    $exe = Join-Path $klasor 'NORVABEX Nesting.exe'

    Write-Output '[1/6] Kurulum yeri hazirlaniyor'
    $adim = 'Kurulum yeri olusturulamadi.'
    [IO.Directory]::CreateDirectory($klasor) | Out-Null
    # The only line that holds both the word and a colon: the wizard takes the path after it.
    Write-Output "Klasor ======== : $klasor"

    # A running pythonw.exe from this folder locks the files that step 3 replaces.
    Write-Output '[2/6] Calisan program durduruluyor'
    $adim = 'Calisan program durdurulamadi.'
    $python = Join-Path $klasor 'python'
    Get-Process -Name pythonw -ErrorAction SilentlyContinue |
        Where-Object { $_.Path -and $_.Path.StartsWith($python, [StringComparison]::OrdinalIgnoreCase) } |
        ForEach-Object { $_.Kill(); $_.WaitForExit() }

    # Program files are overwritten; veri/ (licence, job history, remnant rack) is not in the
    # package and stays as it is.
    Write-Output '[3/6] Program dosyalari kuruluyor'
    $adim = 'Program dosyalari kopyalanamadi.'
    Get-ChildItem -LiteralPath $PSScriptRoot -Force |
        Where-Object { @('kur.ps1', 'paket.zip') -notcontains $_.Name } |
        Copy-Item -Destination $klasor -Recurse -Force

    # Steps 4 and 5 are not needed for the program to run: a failure is a warning.
    Write-Output '[4/6] Masaustu kisayolu olusturuluyor'
    try
    {
        $kisayol = (New-Object -ComObject WScript.Shell).CreateShortcut((Join-Path ([Environment]::GetFolderPath('Desktop')) 'NORVABEX Nesting.lnk'))
        $kisayol.TargetPath = $exe
        $kisayol.WorkingDirectory = $klasor
        $kisayol.Save()
    }
    catch { Bildir 'UYARI: Masaustu kisayolu olusturulamadi.' $_ }

    if ($Tasinabilir)
    {
        Write-Output '[5/6] Acilista baslatma atlandi (tasinabilir kurulum)'
    }
    else
    {
        Write-Output '[5/6] Acilista baslatma ayarlaniyor'
        try
        {
            Set-ItemProperty -Path 'HKLM:\Software\Microsoft\Windows\CurrentVersion\Run' -Name 'NORVABEX Nesting' -Value ('"' + $exe + '"')
        }
        catch { Bildir 'UYARI: Acilista baslatma ayarlanamadi.' $_ }
    }

    Write-Output '[6/6] Program baslatiliyor'
    try
    {
        Start-Process -FilePath $exe -WorkingDirectory $klasor
    }
    catch
    {
        Bildir 'UYARI: Program baslatilamadi.' $_
        exit 2
    }
}
catch
{
    Bildir "DURDURULDU: $adim" $_
    exit 1
}
exit 0
