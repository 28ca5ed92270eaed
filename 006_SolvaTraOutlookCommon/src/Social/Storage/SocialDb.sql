CREATE TABLE EntityNames (
    Name TEXT NOT NULL COLLATE NOCASE,
    EntityId INTEGER NOT NULL,
    PRIMARY KEY (Name, EntityId)
);

CREATE TABLE EntityEmails (
    Email TEXT NOT NULL COLLATE NOCASE,
    EntityId INTEGER NOT NULL,
    PRIMARY KEY (Email, EntityId)
);

CREATE TABLE EntityProfiles (
    EntityId INTEGER NOT NULL,
    ProviderId TEXT NOT NULL,
    UserId TEXT,
    IsPublic INTEGER NOT NULL,
    ConnectionSource INTEGER NOT NULL,
    ConnectionSourceData TEXT,
    FetchTime INTEGER NOT NULL,
    PRIMARY KEY (EntityId, ProviderId)
);

CREATE TABLE Profiles (
    ProviderId TEXT NOT NULL,
    UserId TEXT NOT NULL,
    Data TEXT NOT NULL,
    PRIMARY KEY (ProviderId, UserId)
);

CREATE TABLE Feeds (
    ProviderId TEXT NOT NULL,
    UserId TEXT NOT NULL,
    Data TEXT NOT NULL,
    PRIMARY KEY (ProviderId, UserId)
);

CREATE TABLE EntityLogs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EntityId INTEGER NOT NULL,
    Time INTEGER NOT NULL,
    Message TEXT
);

CREATE INDEX EntityLogsByEntity ON EntityLogs (EntityId);
