-- LecStore database: the table that the export reads (the remarks and indexes of each media)
CREATE TABLE IF NOT EXISTS tRemarkAndIndexes (
	ID INT AUTO_INCREMENT PRIMARY KEY,
	MediaID INT NOT NULL,
	SeekTime INT NOT NULL,
	Remark VARCHAR(255)
);
