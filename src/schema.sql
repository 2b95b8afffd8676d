-- MariaDB tables of the library. The history table goes into the connection's own database.
CREATE TABLE IF NOT EXISTS history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  obj_id INT UNSIGNED NOT NULL,
  obj_type INT UNSIGNED NOT NULL,
  obj_value VARCHAR(255) NULL,
  userrecord INT UNSIGNED NOT NULL,
  ref_value INT NOT NULL,
  daterecord DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3)
);

CREATE DATABASE IF NOT EXISTS files;

CREATE TABLE IF NOT EXISTS files.root (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  uid VARCHAR(64) NOT NULL,
  section VARCHAR(64) NOT NULL,
  title VARCHAR(255) NOT NULL,
  ext VARCHAR(32) NOT NULL,
  filename VARCHAR(255) NULL,
  gzip BOOL NOT NULL,
  crypt BOOL NOT NULL,
  hash VARCHAR(32) NOT NULL
);

-- Each section keeps the parts of its files in a table named after it, of this shape.
CREATE TABLE IF NOT EXISTS files.documents (
  part INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  root INT UNSIGNED NOT NULL,
  data LONGBLOB NOT NULL
);
