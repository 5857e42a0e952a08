-- The program's local database, created on first open. @ID is the site that DBAccess was
-- opened for; its settings and schedule rows start with the defaults of SiteSettingsItem and
-- ScheduleItem.
CREATE TABLE IF NOT EXISTS SiteSettings (
    ID INTEGER PRIMARY KEY,
    Host TEXT,
    UserName TEXT NOT NULL DEFAULT '',
    Password TEXT NOT NULL DEFAULT '',
    Port INTEGER NOT NULL DEFAULT 21,
    AutoStart TEXT NOT NULL DEFAULT '',
    AutoStop TEXT NOT NULL DEFAULT '',
    SpecialFolder TEXT NOT NULL DEFAULT '',
    Passive INTEGER NOT NULL DEFAULT 0,
    FolderLayout INTEGER NOT NULL DEFAULT 0,
    BasicFolderName TEXT NOT NULL DEFAULT '',
    SSL INTEGER NOT NULL DEFAULT 0,
    LastBackupDate TEXT
);

CREATE TABLE IF NOT EXISTS Schedule (
    ID INTEGER PRIMARY KEY,
    ScheduleTime TEXT NOT NULL DEFAULT '',
    Enabled INTEGER NOT NULL DEFAULT 0,
    Daily INTEGER NOT NULL DEFAULT 0,
    Weekly INTEGER NOT NULL DEFAULT 0,
    Monthly INTEGER NOT NULL DEFAULT 0,
    Mon INTEGER NOT NULL DEFAULT 0,
    Tue INTEGER NOT NULL DEFAULT 0,
    Wed INTEGER NOT NULL DEFAULT 0,
    Thu INTEGER NOT NULL DEFAULT 0,
    Fri INTEGER NOT NULL DEFAULT 0,
    Sat INTEGER NOT NULL DEFAULT 0,
    Sun INTEGER NOT NULL DEFAULT 0
);

-- What to back up: a folder with its subfolders (FileName '*.*') or a single file.
CREATE TABLE IF NOT EXISTS FileList (
    ItemID INTEGER PRIMARY KEY,
    Path TEXT NOT NULL,
    FileName TEXT NOT NULL DEFAULT '*.*'
);

-- One row for each uploaded copy, keyed by its remote path in Formatting.FormatPath form.
-- Times are DateTime ticks; CRCCount is the file's LastWriteTime.ToBinary().
CREATE TABLE IF NOT EXISTS Files (
    RemotePath TEXT PRIMARY KEY,
    LocalPath TEXT NOT NULL,
    Size INTEGER NOT NULL,
    Uploaded INTEGER NOT NULL,
    LastModified INTEGER NOT NULL,
    CRCCount INTEGER NOT NULL
);

INSERT OR IGNORE INTO SiteSettings (ID) VALUES (@ID);
INSERT OR IGNORE INTO Schedule (ID) VALUES (@ID);
