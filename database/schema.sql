-- Tables and functions of both servers. Safe to load again: nothing here drops data.

CREATE TABLE IF NOT EXISTS account_tbl (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(32) NOT NULL UNIQUE,
    password VARCHAR(64) NOT NULL,
    authority INT NOT NULL DEFAULT 100
);

CREATE TABLE IF NOT EXISTS character_tbl (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    account_id INT, cluster_id INT, name VARCHAR(32), slot INT, map_id INT,
    hair_id INT, hair_color INT, face_id INT, gender INT, class INT, level INT,
    experience INT, stat_points INT, skill_points INT, money INT,
    strength INT, stamina INT, dexterity INT, intelligence INT,
    pos_x FLOAT, pos_y FLOAT, pos_z FLOAT, hp INT, mp INT, fp INT,
    fly_level INT, fly_experience INT, pvp INT, pk INT, disposition INT,
    party INT, guild INT, pxp1 INT, pxp2 INT
);

CREATE TABLE IF NOT EXISTS item_tbl (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    character_id INT NOT NULL,
    item_id INT NOT NULL,
    item_slot INT NOT NULL
);

-- Both servers insert into this table without naming columns: keep the column order.
CREATE TABLE IF NOT EXISTS server_tbl (
    parent_id INT NOT NULL,
    id INT NOT NULL PRIMARY KEY,
    name VARCHAR(32) NOT NULL,
    ip VARCHAR(64) NOT NULL,
    enabled INT NOT NULL,
    online_limit INT NOT NULL
);

DELIMITER //

-- Gives a new character its starting equipment, in the equipment slots from 0x2A on.
CREATE OR REPLACE FUNCTION character_create_str(p_character_id INT, p_gender INT) RETURNS INT
MODIFIES SQL DATA
BEGIN
    IF p_gender = 0 THEN
        INSERT INTO item_tbl(character_id, item_id, item_slot) VALUES
            (p_character_id, 502, 42), (p_character_id, 506, 44), (p_character_id, 510, 46);
    ELSE
        INSERT INTO item_tbl(character_id, item_id, item_slot) VALUES
            (p_character_id, 504, 42), (p_character_id, 508, 44), (p_character_id, 512, 46);
    END IF;
    RETURN 0;
END //

-- Deletes a character and its items: 0, or -1 when there was no such character.
CREATE OR REPLACE FUNCTION character_delete_str(p_character_id INT) RETURNS INT
MODIFIES SQL DATA
BEGIN
    DELETE FROM item_tbl WHERE character_id = p_character_id;
    DELETE FROM character_tbl WHERE id = p_character_id;
    IF ROW_COUNT() = 0 THEN
        RETURN -1;
    END IF;
    RETURN 0;
END //

DELIMITER ;
