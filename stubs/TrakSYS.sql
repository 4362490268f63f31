-- Stand-in for the TrakSYS SQL Server database: the two tables the Tag Simulator uses, in SQLite, with sample tags.
-- DataType: 0 Integer, 1 Decimal, 2 Boolean, 3 String.
CREATE TABLE tAccessName ( ID INTEGER PRIMARY KEY, Name NVARCHAR(100) COLLATE NOCASE );
CREATE TABLE tTag ( ID INTEGER PRIMARY KEY, Name NVARCHAR(100) COLLATE NOCASE, AccessNameID INTEGER, [Type] INTEGER, DataType INTEGER,
	Value NVARCHAR(255), Quality INTEGER, QualityDescription NVARCHAR(50), UpdateDateTime NVARCHAR(50) );
INSERT INTO tAccessName VALUES ( 1, 'PLC1' ), ( 2, 'PLC2' );
INSERT INTO tTag ( ID, Name, AccessNameID, [Type], DataType, Value ) VALUES
	( 1, 'Line1.Count', 1, 1, 0, '0' ),
	( 2, 'Line1.Speed', 1, 1, 1, '12.5' ),
	( 3, 'Line1.Running', 1, 1, 2, 'True' ),
	( 4, 'Line1.Product', 1, 1, 3, 'Widget' ),
	( 5, 'Line2.Count', 2, 1, 0, '7' ),
	( 6, 'Shift.Target', NULL, 4, 0, '500' );
