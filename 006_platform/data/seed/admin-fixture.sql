-- The first admin of a new store (db.fixtures, read once, when db.dir holds no store yet). Name admin, password
-- admin-pass: its accounts row is the bcrypt of the password's lower-case hex SHA-256, as the server keeps them.
-- Change the password (SetPassword) after the first sign in.
INSERT INTO `profiles` (`id`,`uuid`,`user_uuid`,`name`,`admin_role`,`created`) VALUES
(100,'admin','admin','admin','Admin','2024-01-01 00:00:00');
INSERT INTO `accounts` (`profile_id`,`password`) VALUES
(100,'$2a$10$knkgKxjXJ0l.9j13i0g.Be6WjDYJ42efqcZVquyIOYCGglXOSGWhW');
