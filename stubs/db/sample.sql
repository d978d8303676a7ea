-- STAND-IN sample tenant (Mandant 1) for the host's database: two customers, a supplier, their
-- addresses and contacts, payment terms, three articles, a price list, a framework contract,
-- document types and user-defined fields.

INSERT INTO KHKAdressen (Mandant, Adresse, Matchcode, Anrede, Name1, Name2, Zusatz, Strasse, PLZ, Ort, Land) VALUES
  (1, 1, 'BAUMARKT', 'Firma', 'Baumarkt Nord GmbH', 'Einkauf', NULL, 'Hafenstraße 12', '20457', 'Hamburg', 'D'),
  (1, 2, 'HANDWERK', 'Firma', 'Handwerk Süd KG', NULL, NULL, 'Marktplatz 3', '80331', 'München', 'D'),
  (1, 3, 'DRAHTWERK', 'Firma', 'Drahtwerk West AG', NULL, NULL, 'Industrieweg 7', '44135', 'Dortmund', 'D'),
  (1, 4, 'BAUMARKT-LAGER', 'Firma', 'Baumarkt Nord GmbH', 'Zentrallager', 'Tor 4', 'Lagerweg 1', '21079', 'Hamburg', 'D');

INSERT INTO KHKKontokorrent (Mandant, Kto, Adresse, Zahlungskond, Preisliste) VALUES
  (1, 'D10000', 1, 'Z30', 1),
  (1, 'D10001', 2, 'Z14', NULL),
  (1, 'K70000', 3, 'Z30', NULL);

-- Address 4 is the delivery address of D10000.
INSERT INTO KHKAdressenverweise (Mandant, Adresse, Verweis, Kategorie) VALUES (1, 4, 'D10000.1', 41);

INSERT INTO KHKAnsprechpartner (Mandant, Nummer, Adresse) VALUES (1, 1, 1), (1, 2, 4), (1, 3, 2), (1, 4, 3);

INSERT INTO KHKZahlungskonditionen (Mandant, Zahlungskond, Bezeichnung) VALUES
  (1, 'Z14', '14 Tage netto'),
  (1, 'Z30', '30 Tage netto');

INSERT INTO KHKArtikel (Mandant, Artikelnummer, Bezeichnung1, Basismengeneinheit, Verkaufsmengeneinheit, VerpackungseinheitVK,
  Lagermengeneinheit, MengenumrechnungVkEk2Basis, MengenumrechnungVP2VkEk, MengenumrechnungLager2Basis, Vkpreis, Steuersatz) VALUES
  (1, 'A100', 'Holzschraube 4x40', 'Stk', 'Stk', 'Pak', 'Stk', 1, 100, 1, 0.50, 19),
  (1, 'B200', 'Kupferkabel 3x1,5', 'm', 'Rol', 'Kar', 'Tro', 50, 4, 500, 60.00, 19),
  (1, 'C300', 'Wandfarbe weiß', 'l', 'Eim', NULL, 'l', 10, 1, 1, 45.00, 7);

INSERT INTO KHKPreislisten (Mandant, ID, Bezeichnung) VALUES (1, 1, 'Händler');
INSERT INTO KHKPreislistenArtikel (Mandant, ListeID, Artikelnummer, AbMenge, Einzelpreis) VALUES
  (1, 1, 'A100', 5, 0.45),
  (1, 1, 'A100', 10, 0.40),
  (1, 1, 'A100', 50, 0.35);

INSERT INTO KHKRahmenvertraege (Mandant, ID, Kto, Artikelnummer, MengeneinheitVKEK, Aktiv, IstBeendet, Ueberbuchbar,
  Vertragsbeginn, Vertragsende, Rahmenpreis, Menge, Text) VALUES
  (1, 1, 'D10000', 'B200', 'Rol', true, 0, 0, '2026-01-01', '2030-12-31', 55.00, 100, 'Rahmenvertrag RV-1: Kupferkabel zum Festpreis');

INSERT INTO KHKBelegarten (Mandant, Erfassungsart, Kennzeichen, Bezeichnung, IstRahmenvertrag) VALUES
  (1, 'VK', 'VVA', 'Auftrag', true),
  (1, 'VK', 'VLL', 'Lieferschein', false),
  (1, 'EK', 'EBE', 'Bestellung', false);

INSERT INTO KHKBenutzerfelder (Mandant, Tabelle, Name, Typ, DefaultValue) VALUES
  (1, 'KHKVKBelege', 'Dringend', 'Boolean', '0'),
  (1, 'KHKVKBelege', 'Wunschtermin', 'DateTime', NULL),
  (1, 'KHKVKBelege', 'Kartons', 'LongInt', '0'),
  (1, 'KHKVKBelege', 'Rampe', 'ShortInt', '0'),
  (1, 'KHKVKBelege', 'Gewicht', 'Double', '0'),
  (1, 'KHKVKBelege', 'Hinweis', 'Long', NULL),
  (1, 'KHKVKBelege', 'Kommission', 'String', NULL),
  (1, 'KHKVKBelegePositionen', 'Charge', 'String', NULL),
  (1, 'KHKEKBelege', 'Dringend', 'Boolean', '0');
