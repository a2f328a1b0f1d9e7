-- Demo data store for the stand-in vault server (stubs/Vault.cs): two tables and one view,
-- the view standing for a vault query whose QueryTable is People.
CREATE TABLE Rooms (Number TEXT, Name TEXT);
INSERT INTO Rooms VALUES ('101', 'Lab'), ('102', 'Office');
CREATE TABLE People (Name TEXT, Room TEXT);
INSERT INTO People VALUES ('Ann', '101'), ('Bob', '102');
CREATE VIEW PeopleQuery AS SELECT * FROM People ORDER BY Name;
