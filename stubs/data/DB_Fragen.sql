PRAGMA user_version = 10;
CREATE TABLE Fragen (ID INTEGER PRIMARY KEY, Nummer TEXT, Kapitel INTEGER, Punkte REAL, Text TEXT);
INSERT INTO Fragen VALUES (1, '1.1.01-007', 1, 4, 'Womit müssen Sie rechnen, wenn Kinder am Fahrbahnrand spielen?');
INSERT INTO Fragen VALUES (2, '1.3.01-021', 3, 3, 'Wer hat an einer Kreuzung ohne Verkehrszeichen Vorfahrt?');
INSERT INTO Fragen VALUES (3, '1.4.01-028', NULL, '2', 'Was bedeutet dieses Verkehrszeichen?');
