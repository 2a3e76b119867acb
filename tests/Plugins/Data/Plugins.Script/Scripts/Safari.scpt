return {"ManicTime/WebSites", "Example", "https://www.example.org/page", true}
