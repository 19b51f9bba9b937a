-- The global database LXOffice: the tables behind the global entities' selects.
CREATE TABLE Users (Id integer PRIMARY KEY, Name varchar(64) NOT NULL UNIQUE, Password varchar(256) NOT NULL);
CREATE TABLE UserRights (UserId integer NOT NULL REFERENCES Users, RightId integer NOT NULL, Value integer NOT NULL, PRIMARY KEY (UserId, RightId));
CREATE TABLE Companies (Id integer PRIMARY KEY, Name varchar(64) NOT NULL);
CREATE TABLE CompanyUsers (CompanyId integer NOT NULL REFERENCES Companies, UserId integer NOT NULL REFERENCES Users, PRIMARY KEY (CompanyId, UserId));
CREATE TABLE ServerPath (ServerPath varchar(260) NOT NULL);
