tell application "Broken" to get name of front document
