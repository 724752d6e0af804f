# Stands in for the pack's setup script: installs the application package that lies beside it.
# Placeholder of the product's own script, which is not part of this tree.
$ErrorActionPreference = "Stop"
Add-AppxPackage -Path "$PSScriptRoot\Insight_1.0.0.0_x64.msix"
Write-Host "Success: Your app was successfully installed."
