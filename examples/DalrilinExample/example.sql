-- Baza przykładu Dalrilin (examples/DalrilinExample): ładowana jako root, np. mariadb < example.sql.
-- Tworzy od nowa bazę DalrilinDemo i login dalrilin/dalrilin (TCP 127.0.0.1:3306).
DROP DATABASE IF EXISTS DalrilinDemo;
CREATE DATABASE DalrilinDemo CHARACTER SET utf8mb4 COLLATE utf8mb4_polish_ci;
CREATE USER IF NOT EXISTS 'dalrilin'@'%' IDENTIFIED BY 'dalrilin';
CREATE USER IF NOT EXISTS 'dalrilin'@'localhost' IDENTIFIED BY 'dalrilin';
GRANT ALL ON DalrilinDemo.* TO 'dalrilin'@'%';
GRANT ALL ON DalrilinDemo.* TO 'dalrilin'@'localhost';
USE DalrilinDemo;

-- tablica główna: id, stan wiersza (Source.SQLRowStatus), znacznik czasu zmiany
CREATE TABLE towary (
	id BIGINT AUTO_INCREMENT PRIMARY KEY,
	status SMALLINT NOT NULL DEFAULT 0,
	stamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
	nazwa VARCHAR(60),
	cena DECIMAL(10,2),
	ilosc INT,
	dostawa DATE,
	rodzaj SMALLINT,
	producent_id BIGINT
);

-- słownik dla Instynktu (nazwy kolumn inne niż w towary, bo oba są w jednym zapytaniu)
CREATE TABLE producenci (
	id BIGINT AUTO_INCREMENT PRIMARY KEY,
	stan SMALLINT NOT NULL DEFAULT 0,
	zmiana TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
	producent VARCHAR(60) NOT NULL,
	miasto VARCHAR(40)
);

-- data ostatniej zmiany każdej tablicy (Source.TouchBase, Source.Synchronize)
CREATE TABLE changedate (
	TableName VARCHAR(64) PRIMARY KEY,
	ChangeDate DATETIME NOT NULL
);
-- zmiany spoza Grida (np. klient mariadb) też przesuwają datę zmiany
CREATE TRIGGER towary_ins AFTER INSERT ON towary FOR EACH ROW
	UPDATE changedate SET ChangeDate=NOW() WHERE TableName='towary';
CREATE TRIGGER towary_upd AFTER UPDATE ON towary FOR EACH ROW
	UPDATE changedate SET ChangeDate=NOW() WHERE TableName='towary';

-- uprawnienia (Source.GetPrivilege): typ 0 - dla użytkownika, inny - dla grupy
CREATE TABLE uprawnienia (
	kod VARCHAR(30) NOT NULL,
	dostep SMALLINT NOT NULL,
	uzytkownik BIGINT NOT NULL,
	typ SMALLINT NOT NULL
);

INSERT INTO changedate VALUES ('towary', NOW()), ('producenci', NOW());
INSERT INTO uprawnienia VALUES
	('towary_dodaj', 1, 1, 0), ('towary_zmien', 1, 1, 0), ('towary_usun', 1, 1, 0),
	('producenci_dodaj', 1, 2, 1),
	('towary_usun', 0, 2, 0);
INSERT INTO producenci (producent, miasto) VALUES
	('Fabryka Mebli Kowalski', 'Kraków'), ('Farby Śnieżka', 'Dębica'), ('Narzędzia Nowak', 'Poznań'),
	('Nasz Sklep', 'Kraków');
INSERT INTO towary (nazwa, cena, ilosc, dostawa, rodzaj, producent_id) VALUES
	('Krzesło dębowe', 249.00, 12, '2024-03-04', 0, 1),
	('Stół sosnowy', 899.99, 3, '2024-03-18', 0, 1),
	('Farba biała 10 l', 129.50, 40, '2024-04-02', 1, 2),
	('Farba szara 5 l', 79.90, 25, '2024-05-20', 1, 2),
	('Młotek 500 g', 35.00, 60, '2024-05-21', 2, 3),
	('Wkrętarka', 399.00, 7, '2024-06-10', 2, 3),
	('Klej_stolarski 100%', 19.99, 100, '2024-06-30', 2, 4),
	('Półka ścienna', 149.00, 9, '2024-07-15', 0, 1);
