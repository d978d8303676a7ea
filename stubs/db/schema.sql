-- STAND-IN for the host's tenant database (SQL Server): the tables that the plug-in and the
-- stand-in engine read and write, on PostgreSQL. Names are unquoted, so any case matches.
-- Three helpers let the plug-in's given T-SQL run unchanged: charindex, len and text + text.

CREATE FUNCTION charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT strpos($2, $1)';
CREATE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);

CREATE TABLE KHKAdressen (
  Mandant smallint NOT NULL, Adresse integer NOT NULL, Matchcode text, Anrede text, Name1 text, Name2 text,
  Zusatz text, Strasse text, PLZ text, Ort text, Land text,
  PRIMARY KEY (Mandant, Adresse));

CREATE TABLE KHKKontokorrent (
  Mandant smallint NOT NULL, Kto text NOT NULL, Adresse integer NOT NULL, Zahlungskond text, Preisliste integer,
  PRIMARY KEY (Mandant, Kto));

CREATE TABLE KHKAdressenverweise (
  Mandant smallint NOT NULL, Adresse integer NOT NULL, Verweis text NOT NULL, Kategorie integer NOT NULL);

CREATE TABLE KHKAnsprechpartner (
  Mandant smallint NOT NULL, Nummer integer NOT NULL, Adresse integer NOT NULL,
  PRIMARY KEY (Mandant, Nummer));

CREATE TABLE KHKZahlungskonditionen (
  Mandant smallint NOT NULL, Zahlungskond text NOT NULL, Bezeichnung text NOT NULL,
  PRIMARY KEY (Mandant, Zahlungskond));

-- Factors: base units in one sales unit (VkEk2Basis) and in one stock unit (Lager2Basis),
-- sales units in one package (VP2VkEk).
CREATE TABLE KHKArtikel (
  Mandant smallint NOT NULL, Artikelnummer text NOT NULL, Bezeichnung1 text,
  Basismengeneinheit text NOT NULL, Verkaufsmengeneinheit text NOT NULL, VerpackungseinheitVK text, Lagermengeneinheit text,
  MengenumrechnungVkEk2Basis numeric NOT NULL DEFAULT 1, MengenumrechnungVP2VkEk numeric NOT NULL DEFAULT 1,
  MengenumrechnungLager2Basis numeric NOT NULL DEFAULT 1,
  DezimalstellenBME smallint NOT NULL DEFAULT 2, DezimalstellenVkEk smallint NOT NULL DEFAULT 2, DezimalstellenLME smallint NOT NULL DEFAULT 2,
  Vkpreis numeric NOT NULL DEFAULT 0, Steuersatz numeric NOT NULL DEFAULT 19,
  PRIMARY KEY (Mandant, Artikelnummer));

CREATE TABLE KHKPreislisten (
  Mandant smallint NOT NULL, ID integer NOT NULL, Bezeichnung text NOT NULL,
  PRIMARY KEY (Mandant, ID));

CREATE TABLE KHKPreislistenArtikel (
  Mandant smallint NOT NULL, ListeID integer NOT NULL, Artikelnummer text NOT NULL, AbMenge numeric NOT NULL, Einzelpreis numeric NOT NULL,
  PRIMARY KEY (Mandant, ListeID, Artikelnummer, AbMenge));

-- Framework contracts; IstBeendet and Ueberbuchbar are -1 for yes.
CREATE TABLE KHKRahmenvertraege (
  Mandant smallint NOT NULL, ID integer NOT NULL, Kto text NOT NULL, Artikelnummer text NOT NULL, MengeneinheitVKEK text,
  Aktiv boolean NOT NULL DEFAULT true, IstBeendet smallint, Ueberbuchbar smallint, Vertragsbeginn date, Vertragsende date,
  Rahmenpreis numeric, Menge numeric NOT NULL, Text text,
  PRIMARY KEY (Mandant, ID));

-- Document types; Erfassungsart is VK or EK.
CREATE TABLE KHKBelegarten (
  Mandant smallint NOT NULL, Erfassungsart text NOT NULL, Kennzeichen text NOT NULL, Bezeichnung text NOT NULL,
  IstRahmenvertrag boolean NOT NULL DEFAULT false,
  PRIMARY KEY (Mandant, Erfassungsart, Kennzeichen));

-- User-defined fields of a table; Typ is String, Boolean, DateTime, ShortInt, LongInt, Double or Long.
CREATE TABLE KHKBenutzerfelder (
  Mandant smallint NOT NULL, Tabelle text NOT NULL, Name text NOT NULL, Typ text NOT NULL, DefaultValue text,
  PRIMARY KEY (Mandant, Tabelle, Name));

CREATE TABLE KHKVKBelege (
  Mandant smallint NOT NULL, BelID integer NOT NULL, VorID integer NOT NULL, Kennzeichen text NOT NULL, Belegjahr integer NOT NULL,
  Belegnummer integer NOT NULL, Belegdatum date NOT NULL, A0Konto text NOT NULL, Referenznummer text,
  Nettobetrag numeric NOT NULL, Bruttobetrag numeric NOT NULL,
  PRIMARY KEY (Mandant, BelID));

CREATE TABLE KHKVKBelegePositionen (
  Mandant smallint NOT NULL, BelPosID integer NOT NULL, BelID integer NOT NULL, Position integer NOT NULL, Positionstyp text NOT NULL,
  Artikelnummer text, Menge numeric NOT NULL, Einzelpreis numeric NOT NULL, Gesamtpreis numeric NOT NULL, RahmenvertragsHandle integer NOT NULL,
  Bezeichnung1 text, Langtext text, Kostenstelle text, Kostentraeger text,
  PRIMARY KEY (Mandant, BelPosID));

CREATE TABLE KHKEKBelege (LIKE KHKVKBelege INCLUDING ALL);
CREATE TABLE KHKEKBelegePositionen (LIKE KHKVKBelegePositionen INCLUDING ALL);
