-- Stand-in for Microsoft SQL Server: the demo company database Nexo_Demo on MariaDB, holding only the tables
-- and columns that Nexo2PSS reads and writes, with made-up rows dated relative to the day it is loaded;
-- not the real server or a real Nexo database. Loaded as root by stubs/start.sh; loading it again resets it.
DROP DATABASE IF EXISTS Nexo_Demo;
CREATE DATABASE Nexo_Demo CHARACTER SET utf8mb4 COLLATE utf8mb4_polish_ci;

CREATE USER IF NOT EXISTS 'demo'@'localhost' IDENTIFIED BY 'demo';
CREATE USER IF NOT EXISTS 'demo'@'127.0.0.1' IDENTIFIED BY 'demo';
ALTER USER 'demo'@'localhost' IDENTIFIED BY 'demo';
ALTER USER 'demo'@'127.0.0.1' IDENTIFIED BY 'demo';
GRANT ALL PRIVILEGES ON Nexo_Demo.* TO 'demo'@'localhost';
GRANT ALL PRIVILEGES ON Nexo_Demo.* TO 'demo'@'127.0.0.1';
FLUSH PRIVILEGES;

USE Nexo_Demo;

CREATE TABLE Podmioty (
  Id INT NOT NULL PRIMARY KEY,
  Podtyp INT NOT NULL,
  NIP VARCHAR(20) NULL,
  NazwaSkrocona VARCHAR(100) NOT NULL,
  Sygnatura_PelnaSygnatura VARCHAR(50) NOT NULL
);

CREATE TABLE Podmioty_PolaWlasnePodmiot (
  Id INT NOT NULL PRIMARY KEY,
  PoleWlasne1 VARCHAR(100) NULL, PoleWlasne2 VARCHAR(100) NULL, PoleWlasne3 VARCHAR(100) NULL, PoleWlasne4 VARCHAR(100) NULL,
  PoleWlasne5 VARCHAR(100) NULL, PoleWlasne6 VARCHAR(100) NULL, PoleWlasne7 VARCHAR(100) NULL, PoleWlasne8 VARCHAR(100) NULL
);

CREATE TABLE StatusyDokumentow (
  Id INT NOT NULL PRIMARY KEY,
  SkutekMagazynowyWydania INT NOT NULL
);

CREATE TABLE Dokumenty (
  Id INT NOT NULL PRIMARY KEY,
  Symbol VARCHAR(10) NOT NULL,
  NumerWewnetrzny_Numer INT NOT NULL,
  NumerWewnetrzny_PelnaSygnatura VARCHAR(50) NOT NULL,
  DataWprowadzenia DATETIME NOT NULL,
  DataWydaniaWystawienia DATETIME NOT NULL,
  PodmiotId INT NOT NULL,
  PodmiotWybranyId INT NOT NULL,
  StatusDokumentuId INT NOT NULL,
  Wartosc_BruttoPoRabacie DECIMAL(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE RodzajeAsortymentu (
  Id INT NOT NULL PRIMARY KEY,
  RodzajDlaOpakowania_Id INT NULL,
  StanyMagazynowe TINYINT(1) NOT NULL
);

CREATE TABLE Asortymenty (
  Id INT NOT NULL PRIMARY KEY,
  Symbol VARCHAR(40) NOT NULL,
  Nazwa VARCHAR(200) NOT NULL,
  PKWiU VARCHAR(20) NULL,
  Rodzaj_Id INT NOT NULL,
  IsInRecycleBin TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE StawkiVat (
  Id INT NOT NULL PRIMARY KEY,
  Symbol VARCHAR(10) NOT NULL,
  Stawka DECIMAL(5,2) NOT NULL
);

CREATE TABLE JednostkiMiar (
  Id INT NOT NULL PRIMARY KEY,
  Symbol VARCHAR(10) NOT NULL
);

CREATE TABLE JednostkiMiarAsortymentow (
  Id INT NOT NULL PRIMARY KEY,
  JednostkaMiary_Id INT NOT NULL
);

CREATE TABLE KodyKreskowe (
  Kod VARCHAR(40) NOT NULL,
  JednostkaMiaryAsortymentu_Id INT NOT NULL,
  KEY (JednostkaMiaryAsortymentu_Id)
);

CREATE TABLE StanyMagazynowe (
  Asortyment_Id INT NOT NULL,
  IloscDostepna DECIMAL(18,3) NOT NULL,
  KEY (Asortyment_Id)
);

CREATE TABLE PozycjeDokumentu (
  Dokument_Id INT NOT NULL,
  AsortymentAktualnyId INT NOT NULL,
  StawkaVatId INT NOT NULL,
  JednostkaMiaryAsId INT NOT NULL,
  Ilosc DECIMAL(18,3) NOT NULL,
  Cena_NettoPrzedRabatem DECIMAL(18,2) NOT NULL,
  Cena_NettoPoRabacie DECIMAL(18,2) NOT NULL,
  Cena_BruttoPrzedRabatem DECIMAL(18,2) NOT NULL,
  Cena_BruttoPoRabacie DECIMAL(18,2) NOT NULL,
  CenaEwidencyjna DECIMAL(18,2) NOT NULL,
  KEY (Dokument_Id)
);

CREATE TABLE ParametryOnline (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LiniaProduktow VARCHAR(100) NOT NULL,
  Zakres VARCHAR(100) NULL,
  Klucz VARCHAR(100) NULL,
  Wersja VARCHAR(50) NULL,
  Wartosc LONGTEXT NULL,
  OstatniaAktualizacja DATETIME NULL
);

-- Own company (Podtyp 11) and customers.
INSERT INTO Podmioty VALUES
  (1, 11, '123-456-32-18', 'Moja Firma', 'MOJAFIRMA'),
  (2, 1, '526-000-12-46', 'Jan Kowalski', 'KOWALSKI'),
  (3, 1, '777-000-33-11', 'Hurtownia Żółw Sp. z o.o.', 'ZOLW'),
  (4, 1, NULL, 'Klient detaliczny', 'DETAL'),
  (5, 2, '854-000-21-09', 'Sklep Ćma', 'CMA');

-- Contractors' own fields, by Podmioty.Id.
INSERT INTO Podmioty_PolaWlasnePodmiot VALUES
  (1, 'PL01', 'Kraków', 'A1', NULL, 'e1', 'f1', 'g1', 'h1'),
  (2, 'PL02', 'Łódź', 'A2', 'd2', 'e2', 'f2', 'g2', 'h2'),
  (3, 'PL03', 'Gdańsk', 'A3', 'd3', 'e3', 'f3', 'g3', 'h3'),
  (4, 'PL04', 'Poznań', 'A4', 'd4', 'e4', 'f4', 'g4', 'h4'),
  (5, 'PL05', 'Wrocław', 'A5', 'd5', 'e5', 'f5', 'g5', 'h5');

-- 1: issued from stock (SkutekMagazynowyWydania = 3); 2: not issued.
INSERT INTO StatusyDokumentow VALUES (1, 3), (2, 0);

-- Kinds: 1 goods, 2 returnable packaging, 3 service (keeps no stock).
INSERT INTO RodzajeAsortymentu VALUES (1, NULL, 1), (2, 1, 1), (3, NULL, 0);

INSERT INTO Asortymenty VALUES
  (1, 'MLEKO1L', 'Mleko 2% 1 l', '10.51.11.0', 1, 0),
  (2, 'SER-GOUDA', 'Ser gouda', '10.51.40.0', 1, 0),
  (3, 'BUT-ZWROT', 'Butelka zwrotna 0,5 l', '', 2, 0),
  (4, 'CHLEB', 'Chleb żytni', '10.71.11.0', 1, 0),
  (5, 'KAWA-STARA', 'Kawa ziarnista (wycofana)', '10.83.11.0', 1, 1),
  (6, 'TRANSPORT', 'Usługa transportowa', '49.41.19.0', 3, 0);

INSERT INTO StawkiVat VALUES (1, '23', 23.00), (2, '8', 8.00), (3, '5', 5.00), (4, 'zw', 0.00);

INSERT INTO JednostkiMiar VALUES (1, 'szt'), (2, 'kg');

-- One unit per product, numbered like the product.
INSERT INTO JednostkiMiarAsortymentow VALUES (1, 1), (2, 2), (3, 1), (4, 1), (5, 2), (6, 1);

INSERT INTO KodyKreskowe VALUES
  ('5900000000017', 1), ('2000000000022', 2), ('5900000000031', 3),
  ('5900000000048', 4), ('5900000000055', 5), ('0000000000062', 6);

-- Product 1 sits in two warehouses; product 4 has no stock; product 6 has no stock row.
INSERT INTO StanyMagazynowe VALUES (1, 120.000), (1, 30.000), (2, 12.500), (3, 500.000), (4, 0.000), (5, 3.000);

-- Documents dated relative to today, each with a time of day.
SET @today = CURDATE();
SET @month1 = DATE_FORMAT(@today, '%Y-%m-01');
SET @thisMonth = GREATEST(@today - INTERVAL 3 DAY, @month1);
SET @lastMonth = @month1 - INTERVAL 1 MONTH + INTERVAL 14 DAY;
SET @monthsAgo = @today - INTERVAL 3 MONTH;
SET @lastYear = @today - INTERVAL 1 YEAR;

INSERT INTO Dokumenty (Id, Symbol, NumerWewnetrzny_Numer, NumerWewnetrzny_PelnaSygnatura, DataWprowadzenia,
                       DataWydaniaWystawienia, PodmiotId, PodmiotWybranyId, StatusDokumentuId) VALUES
  (1, 'FS', 12, '', @today + INTERVAL '08:05' HOUR_MINUTE, @today, 2, 2, 1),
  (2, 'FS', 13, '', @today + INTERVAL '10:15' HOUR_MINUTE, @today, 3, 3, 1),
  (3, 'PA', 40, '', @today + INTERVAL '12:40' HOUR_MINUTE, @today, 4, 4, 1),
  (4, 'FS', 11, '', @thisMonth + INTERVAL '09:00' HOUR_MINUTE, @thisMonth, 5, 5, 1),
  (5, 'PA', 39, '', @thisMonth + INTERVAL '14:30' HOUR_MINUTE, @thisMonth, 4, 4, 1),
  (6, 'FS', 8, '', @lastMonth + INTERVAL '11:00' HOUR_MINUTE, @lastMonth, 2, 2, 1),
  (7, 'PA', 21, '', @lastMonth + INTERVAL '17:05' HOUR_MINUTE, @lastMonth, 4, 4, 1),
  (8, 'FS', 3, '', @monthsAgo + INTERVAL '08:45' HOUR_MINUTE, @monthsAgo, 3, 3, 1),
  (9, 'PA', 7, '', @lastYear + INTERVAL '16:20' HOUR_MINUTE, @lastYear, 4, 4, 1),
  (10, 'FS', 14, '', @today + INTERVAL '09:30' HOUR_MINUTE, @today, 2, 2, 2);

UPDATE Dokumenty SET NumerWewnetrzny_PelnaSygnatura =
  CONCAT(Symbol, ' ', NumerWewnetrzny_Numer, '/', YEAR(DataWprowadzenia));

-- Lines: document, product, VAT rate, unit (JednostkiMiarAsortymentow), quantity, prices.
INSERT INTO PozycjeDokumentu VALUES
  (1, 1, 3, 1, 10.000, 3.50, 3.50, 3.68, 3.68, 2.90),
  (1, 3, 1, 3, 10.000, 0.50, 0.50, 0.62, 0.62, 0.50),
  (1, 2, 3, 2, 1.250, 32.00, 30.40, 33.60, 31.92, 26.00),
  (2, 4, 3, 4, 5.000, 4.00, 4.00, 4.20, 4.20, 3.10),
  (2, 6, 1, 6, 1.000, 20.00, 20.00, 24.60, 24.60, 0.00),
  (3, 1, 3, 1, 2.000, 3.50, 3.50, 3.68, 3.68, 2.90),
  (3, 5, 1, 5, 0.500, 40.00, 40.00, 49.20, 49.20, 31.00),
  (4, 2, 3, 2, 2.000, 32.00, 32.00, 33.60, 33.60, 26.00),
  (4, 3, 1, 3, 24.000, 0.50, 0.50, 0.62, 0.62, 0.50),
  (5, 4, 3, 4, 1.000, 4.00, 4.00, 4.20, 4.20, 3.10),
  (6, 1, 3, 1, 20.000, 3.50, 3.33, 3.68, 3.50, 2.90),
  (6, 5, 1, 5, 1.000, 40.00, 40.00, 49.20, 49.20, 31.00),
  (7, 1, 3, 1, 1.000, 3.50, 3.50, 3.68, 3.68, 2.90),
  (8, 2, 3, 2, 3.400, 32.00, 32.00, 33.60, 33.60, 26.00),
  (8, 3, 1, 3, 6.000, 0.50, 0.50, 0.62, 0.62, 0.50),
  (9, 4, 3, 4, 2.000, 4.00, 4.00, 4.20, 4.20, 3.10),
  (10, 1, 3, 1, 3.000, 3.50, 3.50, 3.68, 3.68, 2.90);

UPDATE Dokumenty D SET Wartosc_BruttoPoRabacie =
  (SELECT IFNULL(ROUND(SUM(P.Ilosc * P.Cena_BruttoPoRabacie), 2), 0) FROM PozycjeDokumentu P WHERE P.Dokument_Id = D.Id);
