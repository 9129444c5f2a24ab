-- The tables of file_status.db that the overlay handlers read; the sync client writes them.
CREATE TABLE selsaren_syncs (filePath TEXT PRIMARY KEY);
CREATE TABLE file_status (filePath TEXT PRIMARY KEY, lastModified TEXT);
