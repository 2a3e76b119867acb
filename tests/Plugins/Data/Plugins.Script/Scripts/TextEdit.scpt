return {"ManicTime/Files", "notes.txt - TextEdit", "/Users/a/notes.txt", false}
