-- Start-up data of the game server (006), read by CallersBane.Server.Store.SqlDumpReader when db.dir holds no
-- store yet (db.dump, default data/seed). Every table the entities, their named queries and the stores that work
-- by column name use, and the rows the server needs to start and serve its jobs. All values are made up for it.
-- Times are read in db.timezone (else timezone). No account rows: players register themselves.

-- AccountEntity, FriendEntity
CREATE TABLE `accounts` (
  `profile_id` int(11) NOT NULL,
  `password` varchar(255) DEFAULT NULL,
  PRIMARY KEY (`profile_id`)
);

-- AchievementTypeEntity
CREATE TABLE `achievement_types` (
  `id` smallint(6) NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `description` text,
  `gold_reward` int(11) DEFAULT NULL,
  `group` smallint(6) DEFAULT NULL,
  `sort_id` smallint(6) DEFAULT NULL,
  `part_type` enum('EASY_AI','HARD_AI','MP_QUICK_RANKED') DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- Every id service/achievement/Achievements.cs names; groups 34-36 are the starter-deck series it counts by group.
INSERT INTO `achievement_types` (`id`,`name`,`description`,`gold_reward`,`group`,`sort_id`,`part_type`) VALUES
(1,'Wins 1','Win 1 match.',25,1,1,NULL),
(2,'Wins 5','Win 5 matches.',25,1,2,NULL),
(3,'Wins 10','Win 10 matches.',25,1,3,NULL),
(4,'Wins 20','Win 20 matches.',25,1,4,NULL),
(5,'Wins 50','Win 50 matches.',25,1,5,NULL),
(6,'Wins 100','Win 100 matches.',25,1,6,NULL),
(11,'Graduate','Complete the tutorial.',25,2,1,NULL),
(12,'Deck builder','Save a deck.',25,2,2,NULL),
(13,'Limited builder','Save a limited deck.',25,2,3,NULL),
(14,'Trader','Complete a trade.',25,2,4,NULL),
(15,'New look','Save your avatar.',25,2,5,NULL),
(16,'Trials 1','Complete 1 trial.',25,3,1,NULL),
(17,'Trials 5','Complete 5 trials.',25,3,2,NULL),
(18,'Trials 10','Complete 10 trials.',25,3,3,NULL),
(19,'Trials 20','Complete 20 trials.',25,3,4,NULL),
(22,'Ranked','Play a ranked match.',25,5,1,NULL),
(23,'Ranked wins 1','Win 1 ranked match.',25,5,2,NULL),
(24,'Ranked wins 10','Win 10 ranked matches.',25,5,3,NULL),
(25,'Ranked wins 20','Win 20 ranked matches.',25,5,4,NULL),
(26,'Ranked wins 50','Win 50 ranked matches.',25,5,5,NULL),
(27,'Ranked wins 100','Win 100 ranked matches.',25,5,6,NULL),
(28,'Ranked wins 200','Win 200 ranked matches.',25,5,7,NULL),
(29,'Lucky draw','Buy a random scroll.',25,6,1,NULL),
(30,'Pack','Buy a scroll pack.',25,6,2,NULL),
(31,'Resourceful','Buy a scroll of one resource.',25,6,3,NULL),
(32,'Shopper','Buy a scroll from the store.',25,6,4,NULL),
(34,'Dressed up','Buy an avatar item.',25,6,5,NULL),
(35,'Crafter','Upgrade a scroll to tier 1.',25,6,7,NULL),
(36,'Master crafter','Upgrade a scroll to tier 2.',25,6,8,NULL),
(38,'Collector 60','Own 60 different scrolls.',25,7,1,NULL),
(39,'Collector 120','Own 120 different scrolls.',25,7,2,NULL),
(40,'Collector 180','Own 180 different scrolls.',25,7,3,NULL),
(41,'Collector 240','Own 240 different scrolls.',25,7,4,NULL),
(42,'Rating 1500','Reach a rating of 1500.',25,8,1,NULL),
(43,'Rating 1600','Reach a rating of 1600.',25,8,2,NULL),
(44,'Rating 1700','Reach a rating of 1700.',25,8,3,NULL),
(45,'Rating 1800','Reach a rating of 1800.',25,8,4,NULL),
(46,'Rating 1900','Reach a rating of 1900.',25,8,5,NULL),
(47,'Rating 2000','Reach a rating of 2000.',25,8,6,NULL),
(48,'Top 10000','Reach rank 10000 or better.',25,9,1,NULL),
(49,'Top 5000','Reach rank 5000 or better.',25,9,2,NULL),
(50,'Top 2000','Reach rank 2000 or better.',25,9,3,NULL),
(51,'Top 1000','Reach rank 1000 or better.',25,9,4,NULL),
(52,'Top 500','Reach rank 500 or better.',25,9,5,NULL),
(53,'Top 100','Reach rank 100 or better.',25,9,6,NULL),
(54,'Top 50','Reach rank 50 or better.',25,9,7,NULL),
(55,'Top 10','Reach rank 10 or better.',25,9,8,NULL),
(56,'Top 1','Reach rank 1 or better.',25,9,9,NULL),
(58,'Limited 1','Win 1 limited match.',25,10,1,NULL),
(59,'Limited 2','Win 2 limited matches.',25,10,2,NULL),
(60,'Limited 3','Win 3 limited matches.',25,10,3,NULL),
(61,'Limited 4','Win 4 limited matches.',25,10,4,NULL),
(62,'Limited 5','Win 5 limited matches.',25,10,5,NULL),
(63,'Idol breaker','Deal 10 damage to an idol at once against an easy robot.',25,11,1,'EASY_AI'),
(64,'Clean sweep','Win with all five enemy idols destroyed against an easy robot.',25,12,1,'EASY_AI'),
(65,'Warren','Have six bunnies on the board against an easy robot.',25,13,1,'EASY_AI'),
(67,'Polite','Wish your opponent a good game.',25,15,1,NULL),
(68,'Good sport','Say good game after a win.',25,15,2,NULL),
(69,'Spectator','Watch a match.',25,15,3,NULL),
(70,'Audience 5','Have 5 spectators.',25,16,1,NULL),
(71,'Pure','Win with a single resource.',25,15,4,NULL),
(72,'Mixed','Win with several resources.',25,15,5,NULL),
(73,'Rich 10','Gather 10 resources in a match.',25,17,1,NULL),
(74,'Frugal','Win with at most five resources.',25,15,6,NULL),
(76,'Swift 20','Win a match in 20 turns or fewer.',25,18,1,NULL),
(77,'Quick hands','Win taking under ten seconds a turn against an easy robot.',25,14,1,'EASY_AI'),
(79,'Comeback','Win with two idols left after your opponent nearly won.',25,15,7,NULL),
(82,'Idol breaker','Deal 10 damage to an idol at once against a hard robot.',25,11,2,'HARD_AI'),
(83,'Idol breaker','Deal 10 damage to an idol at once against a player.',25,11,3,'MP_QUICK_RANKED'),
(84,'Clean sweep','Win with all five enemy idols destroyed against a hard robot.',25,12,2,'HARD_AI'),
(85,'Clean sweep','Win with all five enemy idols destroyed against a player.',25,12,3,'MP_QUICK_RANKED'),
(86,'Warren','Have six bunnies on the board against a hard robot.',25,13,2,'HARD_AI'),
(87,'Warren','Have six bunnies on the board against a player.',25,13,3,'MP_QUICK_RANKED'),
(88,'Audience 10','Have 10 spectators.',25,16,2,NULL),
(89,'Audience 20','Have 20 spectators.',25,16,3,NULL),
(90,'Rich 15','Gather 15 resources in a match.',25,17,2,NULL),
(91,'Rich 20','Gather 20 resources in a match.',25,17,3,NULL),
(92,'Swift 15','Win a match in 15 turns or fewer.',25,18,2,NULL),
(93,'Swift 10','Win a match in 10 turns or fewer.',25,18,3,NULL),
(94,'Quick hands','Win taking under ten seconds a turn against a hard robot.',25,14,2,'HARD_AI'),
(95,'Quick hands','Win taking under ten seconds a turn against a player.',25,14,3,'MP_QUICK_RANKED'),
(96,'Order foe 1','Beat the order starter deck 1 time.',25,35,1,NULL),
(97,'Order foe 2','Beat the order starter deck 2 times.',25,35,2,NULL),
(98,'Order foe 3','Beat the order starter deck 3 times.',25,35,3,NULL),
(99,'Order foe 4','Beat the order starter deck 4 times.',25,35,4,NULL),
(100,'Order foe 5','Beat the order starter deck 5 times.',25,35,5,NULL),
(101,'Energy foe 1','Beat the energy starter deck 1 time.',25,34,1,NULL),
(102,'Energy foe 2','Beat the energy starter deck 2 times.',25,34,2,NULL),
(103,'Energy foe 3','Beat the energy starter deck 3 times.',25,34,3,NULL),
(104,'Decay foe 1','Beat the decay starter deck 1 time.',25,36,1,NULL),
(105,'Decay foe 2','Beat the decay starter deck 2 times.',25,36,2,NULL),
(106,'Decay foe 3','Beat the decay starter deck 3 times.',25,36,3,NULL),
(107,'Decay foe 4','Beat the decay starter deck 4 times.',25,36,4,NULL),
(108,'Decay foe 5','Beat the decay starter deck 5 times.',25,36,5,NULL),
(109,'Decay foe 6','Beat the decay starter deck 6 times.',25,36,6,NULL),
(110,'Decay foe 7','Beat the decay starter deck 7 times.',25,36,7,NULL),
(111,'Trials 50','Complete 50 trials.',25,3,5,NULL),
(112,'Buyer','Buy a scroll on the market.',25,15,8,NULL),
(113,'Seller','Sell a scroll on the market.',25,15,9,NULL),
(114,'Daily easy','Complete an easy daily trial.',25,15,10,NULL),
(115,'Daily medium','Complete a medium daily trial.',25,15,11,NULL),
(116,'Daily hard','Complete a hard daily trial.',25,15,12,NULL),
(117,'Collector 300','Own 300 different scrolls.',25,7,5,NULL),
(118,'Collector 360','Own 360 different scrolls.',25,7,6,NULL),
(119,'Idol buyer','Buy an idol.',25,6,6,NULL),
(120,'Contracts 1','Fulfil 1 contract.',25,4,1,NULL),
(121,'Contracts 3','Fulfil 3 contracts.',25,4,2,NULL),
(122,'Contracts 5','Fulfil 5 contracts.',25,4,3,NULL),
(123,'Contracts 10','Fulfil 10 contracts.',25,4,4,NULL),
(124,'Contracts 20','Fulfil 20 contracts.',25,4,5,NULL);

-- AchievementUnlockEntity
CREATE TABLE `achievement_unlocks` (
  `profile_id` int(11) NOT NULL,
  `achievement_type_id` smallint(6) NOT NULL,
  `timestamp` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`profile_id`,`achievement_type_id`)
);

-- AdventureItemTypeEntity
CREATE TABLE `adventure_item_types` (
  `id` smallint(6) NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `description` text,
  `strength` smallint(6) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
INSERT INTO `adventure_item_types` (`id`,`name`,`description`,`strength`) VALUES
(1,'Lantern','Lights the way.',1);

-- AdventureItemEntity
CREATE TABLE `adventure_items` (
  `adventure_id` bigint(20) NOT NULL,
  `adventure_item_type_id` smallint(6) NOT NULL,
  PRIMARY KEY (`adventure_id`,`adventure_item_type_id`)
);

-- AdventureMapDiscoveryEntity
CREATE TABLE `adventure_map_discovery` (
  `adventure_id` bigint(20) NOT NULL,
  `x` int(11) NOT NULL,
  `y` int(11) NOT NULL,
  PRIMARY KEY (`adventure_id`,`x`,`y`)
);

-- AdventureMapEntity
CREATE TABLE `adventure_maps` (
  `name` varchar(255) NOT NULL,
  `tiles` text,
  `width` int(11) DEFAULT NULL,
  `height` int(11) DEFAULT NULL,
  `start_x` int(11) DEFAULT NULL,
  `start_y` int(11) DEFAULT NULL,
  PRIMARY KEY (`name`)
);
INSERT INTO `adventure_maps` (`name`,`tiles`,`width`,`height`,`start_x`,`start_y`) VALUES
('Meadow','1,1,2,4,1,3,1,4,2,1,1,3',4,3,0,0);

-- AdventureMobTypeEntity
CREATE TABLE `adventure_mob_types` (
  `id` smallint(6) NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `difficulty` varchar(255) DEFAULT NULL,
  `deck` varchar(255) DEFAULT NULL,
  `min_gold_reward` int(11) DEFAULT NULL,
  `max_gold_reward` int(11) DEFAULT NULL,
  `card_type_id` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
INSERT INTO `adventure_mob_types` (`id`,`name`,`difficulty`,`deck`,`min_gold_reward`,`max_gold_reward`,`card_type_id`) VALUES
(1,'Wolf pack','easy','Adventure',10,20,3),
(2,'Shamblers','medium','Adventure',20,40,19);

-- AdventureMobEntity
CREATE TABLE `adventure_mobs` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `mob_type_id` smallint(6) DEFAULT NULL,
  `adventure_id` bigint(20) DEFAULT NULL,
  `x` int(11) DEFAULT NULL,
  `y` int(11) DEFAULT NULL,
  `is_mobile` tinyint(1) DEFAULT NULL,
  `killed_turn` int(11) DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- AdventureTileTypeEntity
CREATE TABLE `adventure_tile_types` (
  `id` int(11) NOT NULL,
  `type` varchar(255) DEFAULT NULL,
  `move_cost` int(11) DEFAULT NULL,
  `bitmap` text,
  `biome` varchar(255) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
INSERT INTO `adventure_tile_types` (`id`,`type`,`move_cost`,`bitmap`,`biome`) VALUES
(1,'FIELD',1,'field','plains'),
(2,'FOREST',1,'forest','plains'),
(3,'LAIR',1,'lair','plains'),
(4,'WATER',-1,'water','plains');

-- AdventureEntity
CREATE TABLE `adventures` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `map_id` varchar(255) DEFAULT NULL,
  `x` int(11) DEFAULT NULL,
  `y` int(11) DEFAULT NULL,
  `turn` int(11) DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- AiChatGroupEntity
CREATE TABLE `ai_chat_groups` (
  `id` varchar(255) NOT NULL,
  `response` text NOT NULL,
  `robot_name` varchar(255) DEFAULT NULL,
  PRIMARY KEY (`id`,`response`)
);
INSERT INTO `ai_chat_groups` (`id`,`response`,`robot_name`) VALUES
('greeting','Good luck.',NULL),
('won','Well played.',NULL),
('lost','You win this one.',NULL);

-- AiChatRuleEntity
CREATE TABLE `ai_chat_rules` (
  `effect` varchar(255) NOT NULL,
  `criteria` varchar(255) NOT NULL,
  `probability` double DEFAULT NULL,
  `group_id` varchar(255) DEFAULT NULL,
  PRIMARY KEY (`effect`,`criteria`)
);
INSERT INTO `ai_chat_rules` (`effect`,`criteria`,`probability`,`group_id`) VALUES
('TurnBegin','turn(1)',0.5,'greeting'),
('EndGame','win(true)',1.0,'won'),
('EndGame','win(false)',1.0,'lost');

-- AnimationBundle
CREATE TABLE `animation_bundles` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `data` longblob,
  `hash` varchar(255) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- Card 1's art, as ImportGraphics stores it (served over HTTP at /img/1 and /anim/1).
INSERT INTO `animation_bundles` (`id`,`data`,`hash`) VALUES
(1,0x504B0304140000000800CBB48D5DD9A684C016000000140000001000000073707269746573706F732E6279746573E360126092E2E360146090605060D2603260B2600200504B0304140000000800CBB48D5D84886A2532000000400000000B000000616E696D732E6279746573E3B2E362C94CC94915656070709432E46010D215609060D0F80F038CA10C0C0DF6B10C0C0C0CA9202217C42D05B16A410400504B0304140000000800CBB48D5D000EB8F545000000470000000B000000737072697465732E706E67EB0CF073E7E592E2626060E0F5F470096260606002610E10F9F7CAAC620606063E4F17C7908A39C9168C6C3C025C0C8EEB38139997CF3DCCC0C0C0E0E9EAE7B2CE29A10900504B01021403140000000800CBB48D5DD9A684C01600000014000000100000000000000000000000A4810000000073707269746573706F732E6279746573504B01021403140000000800CBB48D5D84886A2532000000400000000B0000000000000000000000A48144000000616E696D732E6279746573504B01021403140000000800CBB48D5D000EB8F545000000470000000B0000000000000000000000A4819F000000737072697465732E706E67504B05060000000003000300B00000000D0100000000,'f9b26a8c5a1e314b0dceaa903a69d31e');

-- AvatarOutfitEntity
CREATE TABLE `avatar_outfits` (
  `id` int(11) NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `type` enum('COMMON','UNLOCKABLE','STORE') DEFAULT NULL,
  `image` varchar(255) DEFAULT NULL,
  `description` text,
  `head` int(11) DEFAULT NULL,
  `body` int(11) DEFAULT NULL,
  `leg` int(11) DEFAULT NULL,
  `arm_back` int(11) DEFAULT NULL,
  `arm_front` int(11) DEFAULT NULL,
  `cost_multiplier` double DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- A store outfit holds only store parts (buying it unlocks each part, and common parts can't be unlocked); empty slots are skipped.
INSERT INTO `avatar_outfits` (`id`,`name`,`type`,`image`,`description`,`head`,`body`,`leg`,`arm_back`,`arm_front`,`cost_multiplier`) VALUES
(1,'Wayfarer','STORE','wayfarer.png','A traveller''s coat.',6,7,NULL,NULL,NULL,1.0),
(2,'Seer','STORE','seer.png','A long grey robe.',13,14,NULL,NULL,NULL,1.0);

-- AvatarTypeEntity, MutableAvatarTypeEntity
CREATE TABLE `avatar_types` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `type` enum('COMMON','UNLOCKABLE','STORE') DEFAULT NULL,
  `part` enum('HEAD','BODY','LEG','ARM_BACK','ARM_FRONT') DEFAULT NULL,
  `filename` varchar(255) DEFAULT NULL,
  `avatar_set` enum('MALE_1','FEMALE_1') DEFAULT NULL,
  `cost_multiplier` double NOT NULL DEFAULT '1',
  PRIMARY KEY (`id`)
);
-- Each set has a common part of every slot (a new avatar is drawn from them; the front arm matches the back arm by name)
-- and a store head and body.
INSERT INTO `avatar_types` (`id`,`type`,`part`,`filename`,`avatar_set`,`cost_multiplier`) VALUES
(1,'COMMON','HEAD','m_head_1.png','MALE_1',1.0),
(2,'COMMON','BODY','m_body_1.png','MALE_1',1.0),
(3,'COMMON','LEG','m_leg_1.png','MALE_1',1.0),
(4,'COMMON','ARM_BACK','m_arm_back_1.png','MALE_1',1.0),
(5,'COMMON','ARM_FRONT','m_arm_front_1.png','MALE_1',1.0),
(6,'STORE','HEAD','m_head_2.png','MALE_1',1.0),
(7,'STORE','BODY','m_body_2.png','MALE_1',1.0),
(8,'COMMON','HEAD','f_head_1.png','FEMALE_1',1.0),
(9,'COMMON','BODY','f_body_1.png','FEMALE_1',1.0),
(10,'COMMON','LEG','f_leg_1.png','FEMALE_1',1.0),
(11,'COMMON','ARM_BACK','f_arm_back_1.png','FEMALE_1',1.0),
(12,'COMMON','ARM_FRONT','f_arm_front_1.png','FEMALE_1',1.0),
(13,'STORE','HEAD','f_head_2.png','FEMALE_1',1.0),
(14,'STORE','BODY','f_body_2.png','FEMALE_1',1.0);

-- AvatarUnlockEntity
CREATE TABLE `avatar_unlocks` (
  `profile_id` int(11) NOT NULL,
  `avatar_type_id` int(11) NOT NULL,
  PRIMARY KEY (`profile_id`,`avatar_type_id`)
);

-- AvatarEntity
CREATE TABLE `avatars` (
  `profile_id` int(11) NOT NULL,
  `head` int(11) DEFAULT NULL,
  `body` int(11) DEFAULT NULL,
  `leg` int(11) DEFAULT NULL,
  `arm_back` int(11) DEFAULT NULL,
  `arm_front` int(11) DEFAULT NULL,
  PRIMARY KEY (`profile_id`)
);

-- BadWordEntity
CREATE TABLE `bad_words` (
  `word` varchar(255) NOT NULL,
  `allowed` tinyint(1) NOT NULL DEFAULT '0',
  `hits` int(11) NOT NULL DEFAULT '0',
  PRIMARY KEY (`word`)
);
INSERT INTO `bad_words` (`word`,`allowed`,`hits`) VALUES
('badword',0,0);

-- BanEntity
CREATE TABLE `bans` (
  `profile_id` int(11) NOT NULL,
  `room` varchar(255) NOT NULL,
  `expires` datetime DEFAULT NULL,
  PRIMARY KEY (`profile_id`,`room`)
);

-- CampaignStore (by column name)
CREATE TABLE `campaign_roads` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) NOT NULL,
  `patron` varchar(255) DEFAULT NULL,
  `state` varchar(32) DEFAULT NULL,
  `road` mediumtext,
  `started_at` bigint(20) DEFAULT NULL,
  `ended_at` bigint(20) DEFAULT NULL,
  `closed_at` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- CardHistoryEntity
CREATE TABLE `card_history` (
  `card_id` bigint(20) NOT NULL,
  `profile_id` int(11) NOT NULL,
  `date` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`card_id`,`profile_id`)
);

-- CardStatEntity
CREATE TABLE `card_stats` (
  `card_id` bigint(20) NOT NULL,
  `wins` bigint(20) DEFAULT NULL,
  `total_games` bigint(20) DEFAULT NULL,
  `played` bigint(20) DEFAULT NULL,
  `sacrificed` bigint(20) DEFAULT NULL,
  `heal` bigint(20) DEFAULT NULL,
  `damage` bigint(20) DEFAULT NULL,
  `unit_kills` bigint(20) DEFAULT NULL,
  `idol_kills` bigint(20) DEFAULT NULL,
  `destroyed` bigint(20) DEFAULT NULL,
  `created` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`card_id`)
);

-- CardType, MutableCardType
CREATE TABLE `card_types` (
  `id` smallint(6) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) DEFAULT NULL,
  `flavor` text,
  `type` varchar(255) DEFAULT NULL,
  `kind` enum('SPELL','ENCHANTMENT','CREATURE','STRUCTURE') DEFAULT NULL,
  `rarity` int(11) DEFAULT NULL,
  `hp` int(11) DEFAULT NULL,
  `ap` int(11) DEFAULT NULL,
  `ac` int(11) DEFAULT NULL,
  `cost_decay` int(11) DEFAULT NULL,
  `cost_order` int(11) DEFAULT NULL,
  `cost_growth` int(11) DEFAULT NULL,
  `cost_energy` int(11) DEFAULT NULL,
  `set` int(11) DEFAULT NULL,
  `limited_weight` float DEFAULT NULL,
  `rules` text,
  `tags` text,
  `card_image_id` bigint(20) DEFAULT NULL,
  `animation_preview_image_id` bigint(20) DEFAULT NULL,
  `animation_preview_info` text,
  `animation_bundle_id` bigint(20) DEFAULT NULL,
  `public` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- Ids 1-23 are 002's data/card_types.json (same names, costs, stats and rules); 24-26 are the names CardTypeCache looks up.
-- Rarities are spread over 0-2 and every card is public, so that a legal deck (50 scrolls, at most 3 of a type) can be built
-- and the store, packs and limited mode find scrolls of each rarity.
INSERT INTO `card_types` (`id`,`name`,`flavor`,`type`,`kind`,`rarity`,`hp`,`ap`,`ac`,`cost_decay`,`cost_order`,`cost_growth`,`cost_energy`,`set`,`limited_weight`,`rules`,`tags`,`card_image_id`,`animation_preview_image_id`,`animation_preview_info`,`animation_bundle_id`,`public`) VALUES
(1,'Kinfolk Brave',NULL,'Human,Kinfolk','CREATURE',0,3,2,2,0,0,2,0,1,1.0,'AttackForward,Move','',1,NULL,NULL,1,1),
(2,'Beast Rat',NULL,'Beast,Rat','CREATURE',0,2,1,1,0,0,1,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(3,'Ragged Wolf',NULL,'Beast,Wolf','CREATURE',0,2,2,2,0,0,2,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(4,'Brother of the Wolf',NULL,'Human,Kinfolk','CREATURE',1,3,1,3,0,0,3,0,1,1.0,'AttackForward,Move,SummonWolf','',NULL,NULL,NULL,NULL,1),
(5,'Gusty Izulr',NULL,'Beast','CREATURE',2,4,3,3,0,0,4,0,1,1.0,'AttackForward,Move,Haste','',NULL,NULL,NULL,NULL,1),
(6,'Ducal Skirmisher',NULL,'Human,Soldier','CREATURE',0,2,1,1,0,1,0,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(7,'Crossbowman',NULL,'Human,Soldier','CREATURE',0,2,2,2,0,2,0,0,1,1.0,'AttackForwardRanged,Move','',NULL,NULL,NULL,NULL,1),
(8,'Royal Skirmisher',NULL,'Human,Soldier','CREATURE',0,3,2,2,0,2,0,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(9,'Stormknight',NULL,'Human,Knight','CREATURE',2,4,3,3,0,4,0,0,1,1.0,'AttackForward,Move,Haste','',NULL,NULL,NULL,NULL,1),
(10,'Obelisk',NULL,'','STRUCTURE',1,5,1,2,0,3,0,0,1,1.0,'AttackForwardRanged','',NULL,NULL,NULL,NULL,1),
(11,'Quake',NULL,'','SPELL',1,0,0,0,0,0,0,3,1,1.0,'Quake','',NULL,NULL,NULL,NULL,1),
(12,'Iron Whip',NULL,'','SPELL',0,0,0,0,0,1,0,0,1,1.0,'IronWhip','',NULL,NULL,NULL,NULL,1),
(13,'Sister of the Owl',NULL,'Human,Mystic','CREATURE',1,3,1,2,0,2,0,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(14,'Lockling Brood',NULL,'Beast','CREATURE',0,2,1,1,0,0,0,1,1,1.0,'AttackForward,Move,LocklingBrood','',NULL,NULL,NULL,NULL,1),
(15,'Monstrosity',NULL,'Beast','CREATURE',2,5,3,3,0,0,0,5,1,1.0,'AttackForward,Move,MonstrosityModifier','',NULL,NULL,NULL,NULL,1),
(16,'Bunny',NULL,'Beast,Bunny','CREATURE',0,1,1,1,0,0,1,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(17,'Husk',NULL,'Undead','CREATURE',0,2,1,2,1,0,0,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(18,'Illthorn',NULL,'','STRUCTURE',0,2,1,2,1,0,0,0,1,1.0,'AttackForward','',NULL,NULL,NULL,NULL,1),
(19,'Mire Shambler',NULL,'Undead','CREATURE',2,3,2,3,3,0,0,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(20,'Nog',NULL,'Beast','CREATURE',0,1,1,1,0,0,1,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(21,'Revenant',NULL,'Undead','CREATURE',1,2,2,2,2,0,0,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(22,'Gun Automaton',NULL,'Automaton','CREATURE',0,1,1,1,0,0,0,1,1,1.0,'AttackForwardRanged,Move','',NULL,NULL,NULL,NULL,1),
(23,'Scout Automaton',NULL,'Automaton','CREATURE',0,1,1,1,0,0,0,1,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(24,'Mangy Rat',NULL,'Beast,Rat','CREATURE',0,1,1,1,0,0,1,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(25,'Owl',NULL,'Beast','CREATURE',0,1,1,1,0,1,0,0,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1),
(26,'Echomaton',NULL,'Automaton','CREATURE',0,2,2,2,0,0,0,2,1,1.0,'AttackForward,Move','',NULL,NULL,NULL,NULL,1);
-- Enchantments and untargeted spells of each resource, which the tower generator picks from for its themes.
INSERT INTO `card_types` (`id`,`name`,`flavor`,`type`,`kind`,`rarity`,`hp`,`ap`,`ac`,`cost_decay`,`cost_order`,`cost_growth`,`cost_energy`,`set`,`limited_weight`,`rules`,`tags`,`card_image_id`,`animation_preview_image_id`,`animation_preview_info`,`animation_bundle_id`,`public`) VALUES
(60,'Mossy Pelt',NULL,'','ENCHANTMENT',0,0,0,0,0,0,2,0,1,1.0,'BearPaw','',NULL,NULL,NULL,NULL,1),
(61,'Oaken Circlet',NULL,'','ENCHANTMENT',1,0,0,0,0,0,3,0,1,1.0,'CrownOfStrength','',NULL,NULL,NULL,NULL,1),
(62,'Riveted Mail',NULL,'','ENCHANTMENT',0,0,0,0,0,2,0,0,1,1.0,'PlateArmor','',NULL,NULL,NULL,NULL,1),
(63,'Seal of Grace',NULL,'','ENCHANTMENT',1,0,0,0,0,1,0,0,1,1.0,'DivineMark','',NULL,NULL,NULL,NULL,1),
(64,'Cog Heart',NULL,'','ENCHANTMENT',0,0,0,0,0,0,0,2,1,1.0,'MetalHeart','',NULL,NULL,NULL,NULL,1),
(65,'Boiler Strain',NULL,'','ENCHANTMENT',1,0,0,0,0,0,0,1,1,1.0,'Overdrive','',NULL,NULL,NULL,NULL,1),
(66,'Creaking Joints',NULL,'','ENCHANTMENT',0,0,0,0,2,0,0,0,1,1.0,'Arthritis','',NULL,NULL,NULL,NULL,1),
(67,'Tainted Blood',NULL,'','ENCHANTMENT',0,0,0,0,1,0,0,0,1,1.0,'PoisonEnchantment','',NULL,NULL,NULL,NULL,1),
(68,'Green Tidings',NULL,'','SPELL',0,0,0,0,0,0,2,0,1,1.0,'NaturalAdvantage','',NULL,NULL,NULL,NULL,1),
(69,'Ground Swell',NULL,'','SPELL',1,0,0,0,0,0,3,0,1,1.0,'Rumble','',NULL,NULL,NULL,NULL,1),
(70,'Muster Call',NULL,'','SPELL',0,0,0,0,0,2,0,0,1,1.0,'Rallying','',NULL,NULL,NULL,NULL,1),
(71,'Heralds Call',NULL,'','SPELL',1,0,0,0,0,2,0,0,1,1.0,'RoyalInspiration','',NULL,NULL,NULL,NULL,1),
(72,'Static Lash',NULL,'','SPELL',1,0,0,0,0,0,0,3,1,1.0,'SurgeDischarge','',NULL,NULL,NULL,NULL,1),
(73,'Grave Tide',NULL,'','SPELL',2,0,0,0,5,0,0,0,1,1.0,'Necrogeddon','',NULL,NULL,NULL,NULL,1),
(74,'Rattling March',NULL,'','SPELL',0,0,0,0,2,0,0,0,1,1.0,'RestlessBones','',NULL,NULL,NULL,NULL,1);

-- Card
CREATE TABLE `cards` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) DEFAULT NULL,
  `type_id` smallint(6) DEFAULT NULL,
  `level` tinyint(4) DEFAULT NULL,
  `tradable` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
INSERT INTO `cards` (`id`,`owner_id`,`type_id`,`level`,`tradable`) VALUES
(1001,1,1,0,0),(1002,1,1,0,0),(1003,1,1,0,0),(1004,1,2,0,0),(1005,1,2,0,0),(1006,1,2,0,0),(1007,1,3,0,0),(1008,1,3,0,0),(1009,1,3,0,0),(1010,1,4,0,0),
(1011,1,4,0,0),(1012,1,4,0,0),(1013,1,5,0,0),(1014,1,5,0,0),(1015,1,5,0,0),(1016,1,16,0,0),(1017,1,16,0,0),(1018,1,16,0,0),(1019,1,20,0,0),(1020,1,20,0,0),
(1021,1,20,0,0),(1022,1,24,0,0),(1023,1,24,0,0),(1024,1,24,0,0),(1025,1,6,0,0),(1026,1,6,0,0),(1027,1,6,0,0),(1028,1,12,0,0),(1029,1,12,0,0),(1030,1,12,0,0),
(1031,1,14,0,0),(1032,1,14,0,0),(1033,1,14,0,0),(1034,1,17,0,0),(1035,1,17,0,0),(1036,1,17,0,0),(1037,1,18,0,0),(1038,1,18,0,0),(1039,1,18,0,0),(1040,1,22,0,0),
(1041,1,22,0,0),(1042,1,22,0,0),(1043,1,23,0,0),(1044,1,23,0,0),(1045,1,23,0,0),(1046,1,25,0,0),(1047,1,25,0,0),(1048,1,25,0,0),(1049,1,7,0,0),(1050,1,7,0,0),
(1051,1,6,0,0),(1052,1,6,0,0),(1053,1,6,0,0),(1054,1,7,0,0),(1055,1,7,0,0),(1056,1,7,0,0),(1057,1,8,0,0),(1058,1,8,0,0),(1059,1,8,0,0),(1060,1,9,0,0),
(1061,1,9,0,0),(1062,1,9,0,0),(1063,1,10,0,0),(1064,1,10,0,0),(1065,1,10,0,0),(1066,1,12,0,0),(1067,1,12,0,0),(1068,1,12,0,0),(1069,1,13,0,0),(1070,1,13,0,0),
(1071,1,13,0,0),(1072,1,25,0,0),(1073,1,25,0,0),(1074,1,25,0,0),(1075,1,2,0,0),(1076,1,2,0,0),(1077,1,2,0,0),(1078,1,14,0,0),(1079,1,14,0,0),(1080,1,14,0,0),
(1081,1,16,0,0),(1082,1,16,0,0),(1083,1,16,0,0),(1084,1,17,0,0),(1085,1,17,0,0),(1086,1,17,0,0),(1087,1,18,0,0),(1088,1,18,0,0),(1089,1,18,0,0),(1090,1,20,0,0),
(1091,1,20,0,0),(1092,1,20,0,0),(1093,1,22,0,0),(1094,1,22,0,0),(1095,1,22,0,0),(1096,1,23,0,0),(1097,1,23,0,0),(1098,1,23,0,0),(1099,1,24,0,0),(1100,1,24,0,0),
(1101,1,11,0,0),(1102,1,11,0,0),(1103,1,11,0,0),(1104,1,14,0,0),(1105,1,14,0,0),(1106,1,14,0,0),(1107,1,15,0,0),(1108,1,15,0,0),(1109,1,15,0,0),(1110,1,22,0,0),
(1111,1,22,0,0),(1112,1,22,0,0),(1113,1,23,0,0),(1114,1,23,0,0),(1115,1,23,0,0),(1116,1,26,0,0),(1117,1,26,0,0),(1118,1,26,0,0),(1119,1,2,0,0),(1120,1,2,0,0),
(1121,1,2,0,0),(1122,1,6,0,0),(1123,1,6,0,0),(1124,1,6,0,0),(1125,1,12,0,0),(1126,1,12,0,0),(1127,1,12,0,0),(1128,1,16,0,0),(1129,1,16,0,0),(1130,1,16,0,0),
(1131,1,17,0,0),(1132,1,17,0,0),(1133,1,17,0,0),(1134,1,18,0,0),(1135,1,18,0,0),(1136,1,18,0,0),(1137,1,20,0,0),(1138,1,20,0,0),(1139,1,20,0,0),(1140,1,24,0,0),
(1141,1,24,0,0),(1142,1,24,0,0),(1143,1,25,0,0),(1144,1,25,0,0),(1145,1,25,0,0),(1146,1,1,0,0),(1147,1,1,0,0),(1148,1,1,0,0),(1149,1,3,0,0),(1150,1,3,0,0),
(1151,1,17,0,0),(1152,1,17,0,0),(1153,1,17,0,0),(1154,1,18,0,0),(1155,1,18,0,0),(1156,1,18,0,0),(1157,1,19,0,0),(1158,1,19,0,0),(1159,1,19,0,0),(1160,1,21,0,0),
(1161,1,21,0,0),(1162,1,21,0,0),(1163,1,2,0,0),(1164,1,2,0,0),(1165,1,2,0,0),(1166,1,6,0,0),(1167,1,6,0,0),(1168,1,6,0,0),(1169,1,12,0,0),(1170,1,12,0,0),
(1171,1,12,0,0),(1172,1,14,0,0),(1173,1,14,0,0),(1174,1,14,0,0),(1175,1,16,0,0),(1176,1,16,0,0),(1177,1,16,0,0),(1178,1,20,0,0),(1179,1,20,0,0),(1180,1,20,0,0),
(1181,1,22,0,0),(1182,1,22,0,0),(1183,1,22,0,0),(1184,1,23,0,0),(1185,1,23,0,0),(1186,1,23,0,0),(1187,1,24,0,0),(1188,1,24,0,0),(1189,1,24,0,0),(1190,1,25,0,0),
(1191,1,25,0,0),(1192,1,25,0,0),(1193,1,1,0,0),(1194,1,1,0,0),(1195,1,1,0,0),(1196,1,3,0,0),(1197,1,3,0,0),(1198,1,3,0,0),(1199,1,7,0,0),(1200,1,7,0,0),
(1201,3,1,0,0),(1202,3,2,0,0),(1203,3,3,0,0),(1204,3,4,0,0),(1205,3,5,0,0),(1206,3,16,0,0),(1207,3,20,0,0),(1208,3,24,0,0),(1209,3,1,0,0),(1210,3,2,0,0),
(1211,3,3,0,0),(1212,3,4,0,0),(1213,3,5,0,0),(1214,3,16,0,0),(1215,3,20,0,0),(1216,3,24,0,0),(1217,3,1,0,0),(1218,3,2,0,0),(1219,3,3,0,0),(1220,3,4,0,0),
(1221,3,5,0,0),(1222,3,16,0,0),(1223,3,20,0,0),(1224,3,24,0,0),(1225,3,1,0,0),(1226,3,2,0,0),(1227,3,3,0,0),(1228,3,4,0,0),(1229,3,5,0,0),(1230,3,16,0,0),
(1231,4,6,0,0),(1232,4,7,0,0),(1233,4,8,0,0),(1234,4,9,0,0),(1235,4,10,0,0),(1236,4,12,0,0),(1237,4,13,0,0),(1238,4,25,0,0),(1239,4,6,0,0),(1240,4,7,0,0),
(1241,4,8,0,0),(1242,4,9,0,0),(1243,4,10,0,0),(1244,4,12,0,0),(1245,4,13,0,0),(1246,4,25,0,0),(1247,4,6,0,0),(1248,4,7,0,0),(1249,4,8,0,0),(1250,4,9,0,0),
(1251,4,10,0,0),(1252,4,12,0,0),(1253,4,13,0,0),(1254,4,25,0,0),(1255,4,6,0,0),(1256,4,7,0,0),(1257,4,8,0,0),(1258,4,9,0,0),(1259,4,10,0,0),(1260,4,12,0,0),
(1261,5,1,0,0),(1262,5,2,0,0),(1263,5,3,0,0),(1264,5,4,0,0),(1265,5,5,0,0),(1266,5,16,0,0),(1267,5,20,0,0),(1268,5,24,0,0),(1269,5,1,0,0),(1270,5,2,0,0),
(1271,5,3,0,0),(1272,5,4,0,0),(1273,5,5,0,0),(1274,5,16,0,0),(1275,5,20,0,0),(1276,5,24,0,0),(1277,5,1,0,0),(1278,5,2,0,0),(1279,5,3,0,0),(1280,5,4,0,0),
(1281,5,5,0,0),(1282,5,16,0,0),(1283,5,20,0,0),(1284,5,24,0,0),(1285,5,1,0,0),(1286,5,2,0,0),(1287,5,3,0,0),(1288,5,4,0,0),(1289,5,5,0,0),(1290,5,16,0,0),
(1291,5,6,0,0),(1292,5,7,0,0),(1293,5,8,0,0),(1294,5,9,0,0),(1295,5,10,0,0),(1296,5,12,0,0),(1297,5,13,0,0),(1298,5,25,0,0),(1299,5,6,0,0),(1300,5,7,0,0),
(1301,5,8,0,0),(1302,5,9,0,0),(1303,5,10,0,0),(1304,5,12,0,0),(1305,5,13,0,0),(1306,5,25,0,0),(1307,5,6,0,0),(1308,5,7,0,0),(1309,5,8,0,0),(1310,5,9,0,0),
(1311,5,10,0,0),(1312,5,12,0,0),(1313,5,13,0,0),(1314,5,25,0,0),(1315,5,6,0,0),(1316,5,7,0,0),(1317,5,8,0,0),(1318,5,9,0,0),(1319,5,10,0,0),(1320,5,12,0,0),
(1321,5,11,0,0),(1322,5,14,0,0),(1323,5,15,0,0),(1324,5,22,0,0),(1325,5,23,0,0),(1326,5,26,0,0),(1327,5,11,0,0),(1328,5,14,0,0),(1329,5,15,0,0),(1330,5,22,0,0),
(1331,5,23,0,0),(1332,5,26,0,0),(1333,5,11,0,0),(1334,5,14,0,0),(1335,5,15,0,0),(1336,5,22,0,0),(1337,5,23,0,0),(1338,5,26,0,0),(1339,5,11,0,0),(1340,5,14,0,0),
(1341,5,15,0,0),(1342,5,22,0,0),(1343,5,23,0,0),(1344,5,26,0,0),(1345,5,11,0,0),(1346,5,14,0,0),(1347,5,15,0,0),(1348,5,22,0,0),(1349,5,23,0,0),(1350,5,26,0,0),
(1351,5,17,0,0),(1352,5,18,0,0),(1353,5,19,0,0),(1354,5,21,0,0),(1355,5,17,0,0),(1356,5,18,0,0),(1357,5,19,0,0),(1358,5,21,0,0),(1359,5,17,0,0),(1360,5,18,0,0),
(1361,5,19,0,0),(1362,5,21,0,0),(1363,5,17,0,0),(1364,5,18,0,0),(1365,5,19,0,0),(1366,5,21,0,0),(1367,5,17,0,0),(1368,5,18,0,0),(1369,5,19,0,0),(1370,5,21,0,0),
(1371,5,17,0,0),(1372,5,18,0,0),(1373,5,19,0,0),(1374,5,21,0,0),(1375,5,17,0,0),(1376,5,18,0,0),(1377,5,19,0,0),(1378,5,21,0,0),(1379,5,17,0,0),(1380,5,18,0,0),
(1381,7,11,0,0),(1382,7,14,0,0),(1383,7,15,0,0),(1384,7,22,0,0),(1385,7,23,0,0),(1386,7,26,0,0),(1387,7,11,0,0),(1388,7,14,0,0),(1389,7,15,0,0),(1390,7,22,0,0),
(1391,7,23,0,0),(1392,7,26,0,0),(1393,7,11,0,0),(1394,7,14,0,0),(1395,7,15,0,0),(1396,7,22,0,0),(1397,7,23,0,0),(1398,7,26,0,0),(1399,7,11,0,0),(1400,7,14,0,0),
(1401,7,15,0,0),(1402,7,22,0,0),(1403,7,23,0,0),(1404,7,26,0,0),(1405,7,11,0,0),(1406,7,14,0,0),(1407,7,15,0,0),(1408,7,22,0,0),(1409,7,23,0,0),(1410,7,26,0,0),
(1411,8,17,0,0),(1412,8,18,0,0),(1413,8,19,0,0),(1414,8,21,0,0),(1415,8,17,0,0),(1416,8,18,0,0),(1417,8,19,0,0),(1418,8,21,0,0),(1419,8,17,0,0),(1420,8,18,0,0),
(1421,8,19,0,0),(1422,8,21,0,0),(1423,8,17,0,0),(1424,8,18,0,0),(1425,8,19,0,0),(1426,8,21,0,0),(1427,8,17,0,0),(1428,8,18,0,0),(1429,8,19,0,0),(1430,8,21,0,0),
(1431,8,17,0,0),(1432,8,18,0,0),(1433,8,19,0,0),(1434,8,21,0,0),(1435,8,17,0,0),(1436,8,18,0,0),(1437,8,19,0,0),(1438,8,21,0,0),(1439,8,17,0,0),(1440,8,18,0,0),
(1441,6,6,0,0),(1442,6,7,0,0),(1443,6,8,0,0),(1444,6,9,0,0),(1445,6,10,0,0),(1446,6,12,0,0),(1447,6,13,0,0),(1448,6,25,0,0),(1449,6,6,0,0),(1450,6,7,0,0),
(1451,6,8,0,0),(1452,6,9,0,0),(1453,6,10,0,0),(1454,6,12,0,0),(1455,6,13,0,0),(1456,6,25,0,0),(1457,6,6,0,0),(1458,6,7,0,0),(1459,6,8,0,0),(1460,6,9,0,0);

-- CompetitiveGameStore (by column name)
CREATE TABLE `competitive_game_cards` (
  `game_id` bigint(20) NOT NULL,
  `profile_id` int(11) NOT NULL,
  `card_type_id` int(11) NOT NULL,
  `in_deck` int(11) DEFAULT NULL,
  `drawn` int(11) DEFAULT NULL,
  `played` int(11) DEFAULT NULL,
  `sacrificed` int(11) DEFAULT NULL,
  PRIMARY KEY (`game_id`,`profile_id`,`card_type_id`)
);

-- CompetitiveGameStore (by column name)
CREATE TABLE `competitive_games` (
  `game_id` bigint(20) NOT NULL,
  `kind` varchar(32) DEFAULT NULL,
  `tournament_id` bigint(20) DEFAULT NULL,
  `match_no` int(11) DEFAULT NULL,
  `game_no` int(11) DEFAULT NULL,
  `started_at` bigint(20) DEFAULT NULL,
  `ended_at` bigint(20) DEFAULT NULL,
  `rounds` int(11) DEFAULT NULL,
  `white_profile_id` int(11) DEFAULT NULL,
  `black_profile_id` int(11) DEFAULT NULL,
  `white_rating_before` int(11) DEFAULT NULL,
  `black_rating_before` int(11) DEFAULT NULL,
  `white_rating_after` int(11) DEFAULT NULL,
  `black_rating_after` int(11) DEFAULT NULL,
  `winner` tinyint(4) DEFAULT NULL,
  `end_reason` varchar(64) DEFAULT NULL,
  `white_resources` varchar(255) DEFAULT NULL,
  `black_resources` varchar(255) DEFAULT NULL,
  `build_id` varchar(64) DEFAULT NULL,
  PRIMARY KEY (`game_id`)
);

-- CustomDeckCardEntity
CREATE TABLE `custom_deck_cards` (
  `custom_deck_id` bigint(20) NOT NULL,
  `card_id` bigint(20) NOT NULL,
  PRIMARY KEY (`custom_deck_id`,`card_id`)
);

-- CustomDeckEntity
CREATE TABLE `custom_decks` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `name` varchar(255) DEFAULT NULL,
  `resources` varchar(255) DEFAULT NULL,
  `date` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- A lab deck for PlaySinglePlayerLabMatch: the template's growth starter scrolls.
INSERT INTO `custom_decks` (`id`,`profile_id`,`name`,`resources`,`date`) VALUES
(1,1,'Lab Growth','GROWTH','2024-01-01 00:00:00');
INSERT INTO `custom_deck_cards` (`custom_deck_id`,`card_id`) VALUES
(1,1001),(1,1002),(1,1003),(1,1004),(1,1005),(1,1006),(1,1007),(1,1008),(1,1009),(1,1010),
(1,1011),(1,1012),(1,1013),(1,1014),(1,1015),(1,1016),(1,1017),(1,1018),(1,1019),(1,1020),
(1,1021),(1,1022),(1,1023),(1,1024),(1,1025),(1,1026),(1,1027),(1,1028),(1,1029),(1,1030),
(1,1031),(1,1032),(1,1033),(1,1034),(1,1035),(1,1036),(1,1037),(1,1038),(1,1039),(1,1040),
(1,1041),(1,1042),(1,1043),(1,1044),(1,1045),(1,1046),(1,1047),(1,1048),(1,1049),(1,1050);

-- CustomGameEntity
CREATE TABLE `custom_game` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) DEFAULT NULL,
  `profile_id` int(11) DEFAULT NULL,
  `code` text,
  `description_p1` text,
  `description_p2` text,
  `total_rates` int(11) DEFAULT NULL,
  `total_rating` int(11) DEFAULT NULL,
  `single_player` tinyint(1) DEFAULT NULL,
  `flavor` text,
  `profile_name` varchar(255) DEFAULT NULL,
  `deck_p1` text,
  `deck_p2` text,
  `bet` varchar(255) DEFAULT NULL,
  `timer` varchar(255) DEFAULT NULL,
  `compile_success` tinyint(1) DEFAULT NULL,
  `choose_deck_p1` tinyint(1) DEFAULT NULL,
  `choose_deck_p2` tinyint(1) DEFAULT NULL,
  `choose_difficulty` tinyint(1) DEFAULT NULL,
  `is_public` tinyint(1) DEFAULT NULL,
  `is_puzzle` tinyint(1) DEFAULT NULL,
  `is_campaign` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- A single-player custom game for PlaySinglePlayerCustomQuickmatch, and a two-player one with a short turn timer.
INSERT INTO `custom_game` (`id`,`name`,`profile_id`,`code`,`total_rates`,`total_rating`,`single_player`,`profile_name`,`compile_success`,`choose_deck_p1`,`choose_deck_p2`,`choose_difficulty`,`is_public`,`is_puzzle`,`is_campaign`) VALUES
(1,'Sparring',1,'difficulty(easy)',1,3,1,'DeckTemplate',1,1,0,1,1,0,0),
(2,'Blitz',1,'timer(3)',1,3,0,'DeckTemplate',1,1,1,0,1,0,0);

-- CustomGamesWonEntity
CREATE TABLE `custom_games_won` (
  `custom_game_id` int(11) NOT NULL,
  `profile_id` int(11) NOT NULL,
  PRIMARY KEY (`custom_game_id`,`profile_id`)
);

-- DeckCard
CREATE TABLE `deck_cards` (
  `deck_id` bigint(20) NOT NULL,
  `card_id` bigint(20) NOT NULL,
  PRIMARY KEY (`deck_id`,`card_id`)
);
INSERT INTO `deck_cards` (`deck_id`,`card_id`) VALUES
(1,1001),(1,1002),(1,1003),(1,1004),(1,1005),(1,1006),(1,1007),(1,1008),(1,1009),(1,1010),
(1,1011),(1,1012),(1,1013),(1,1014),(1,1015),(1,1016),(1,1017),(1,1018),(1,1019),(1,1020),
(1,1021),(1,1022),(1,1023),(1,1024),(1,1025),(1,1026),(1,1027),(1,1028),(1,1029),(1,1030),
(1,1031),(1,1032),(1,1033),(1,1034),(1,1035),(1,1036),(1,1037),(1,1038),(1,1039),(1,1040),
(1,1041),(1,1042),(1,1043),(1,1044),(1,1045),(1,1046),(1,1047),(1,1048),(1,1049),(1,1050),
(2,1051),(2,1052),(2,1053),(2,1054),(2,1055),(2,1056),(2,1057),(2,1058),(2,1059),(2,1060),
(2,1061),(2,1062),(2,1063),(2,1064),(2,1065),(2,1066),(2,1067),(2,1068),(2,1069),(2,1070),
(2,1071),(2,1072),(2,1073),(2,1074),(2,1075),(2,1076),(2,1077),(2,1078),(2,1079),(2,1080),
(2,1081),(2,1082),(2,1083),(2,1084),(2,1085),(2,1086),(2,1087),(2,1088),(2,1089),(2,1090),
(2,1091),(2,1092),(2,1093),(2,1094),(2,1095),(2,1096),(2,1097),(2,1098),(2,1099),(2,1100),
(3,1101),(3,1102),(3,1103),(3,1104),(3,1105),(3,1106),(3,1107),(3,1108),(3,1109),(3,1110),
(3,1111),(3,1112),(3,1113),(3,1114),(3,1115),(3,1116),(3,1117),(3,1118),(3,1119),(3,1120),
(3,1121),(3,1122),(3,1123),(3,1124),(3,1125),(3,1126),(3,1127),(3,1128),(3,1129),(3,1130),
(3,1131),(3,1132),(3,1133),(3,1134),(3,1135),(3,1136),(3,1137),(3,1138),(3,1139),(3,1140),
(3,1141),(3,1142),(3,1143),(3,1144),(3,1145),(3,1146),(3,1147),(3,1148),(3,1149),(3,1150),
(4,1151),(4,1152),(4,1153),(4,1154),(4,1155),(4,1156),(4,1157),(4,1158),(4,1159),(4,1160),
(4,1161),(4,1162),(4,1163),(4,1164),(4,1165),(4,1166),(4,1167),(4,1168),(4,1169),(4,1170),
(4,1171),(4,1172),(4,1173),(4,1174),(4,1175),(4,1176),(4,1177),(4,1178),(4,1179),(4,1180),
(4,1181),(4,1182),(4,1183),(4,1184),(4,1185),(4,1186),(4,1187),(4,1188),(4,1189),(4,1190),
(4,1191),(4,1192),(4,1193),(4,1194),(4,1195),(4,1196),(4,1197),(4,1198),(4,1199),(4,1200),
(5,1201),(5,1202),(5,1203),(5,1204),(5,1205),(5,1206),(5,1207),(5,1208),(5,1209),(5,1210),
(5,1211),(5,1212),(5,1213),(5,1214),(5,1215),(5,1216),(5,1217),(5,1218),(5,1219),(5,1220),
(5,1221),(5,1222),(5,1223),(5,1224),(5,1225),(5,1226),(5,1227),(5,1228),(5,1229),(5,1230),
(6,1231),(6,1232),(6,1233),(6,1234),(6,1235),(6,1236),(6,1237),(6,1238),(6,1239),(6,1240),
(6,1241),(6,1242),(6,1243),(6,1244),(6,1245),(6,1246),(6,1247),(6,1248),(6,1249),(6,1250),
(6,1251),(6,1252),(6,1253),(6,1254),(6,1255),(6,1256),(6,1257),(6,1258),(6,1259),(6,1260),
(7,1261),(7,1262),(7,1263),(7,1264),(7,1265),(7,1266),(7,1267),(7,1268),(7,1269),(7,1270),
(7,1271),(7,1272),(7,1273),(7,1274),(7,1275),(7,1276),(7,1277),(7,1278),(7,1279),(7,1280),
(7,1281),(7,1282),(7,1283),(7,1284),(7,1285),(7,1286),(7,1287),(7,1288),(7,1289),(7,1290),
(8,1291),(8,1292),(8,1293),(8,1294),(8,1295),(8,1296),(8,1297),(8,1298),(8,1299),(8,1300),
(8,1301),(8,1302),(8,1303),(8,1304),(8,1305),(8,1306),(8,1307),(8,1308),(8,1309),(8,1310),
(8,1311),(8,1312),(8,1313),(8,1314),(8,1315),(8,1316),(8,1317),(8,1318),(8,1319),(8,1320),
(9,1321),(9,1322),(9,1323),(9,1324),(9,1325),(9,1326),(9,1327),(9,1328),(9,1329),(9,1330),
(9,1331),(9,1332),(9,1333),(9,1334),(9,1335),(9,1336),(9,1337),(9,1338),(9,1339),(9,1340),
(9,1341),(9,1342),(9,1343),(9,1344),(9,1345),(9,1346),(9,1347),(9,1348),(9,1349),(9,1350),
(10,1351),(10,1352),(10,1353),(10,1354),(10,1355),(10,1356),(10,1357),(10,1358),(10,1359),(10,1360),
(10,1361),(10,1362),(10,1363),(10,1364),(10,1365),(10,1366),(10,1367),(10,1368),(10,1369),(10,1370),
(10,1371),(10,1372),(10,1373),(10,1374),(10,1375),(10,1376),(10,1377),(10,1378),(10,1379),(10,1380),
(11,1381),(11,1382),(11,1383),(11,1384),(11,1385),(11,1386),(11,1387),(11,1388),(11,1389),(11,1390),
(11,1391),(11,1392),(11,1393),(11,1394),(11,1395),(11,1396),(11,1397),(11,1398),(11,1399),(11,1400),
(11,1401),(11,1402),(11,1403),(11,1404),(11,1405),(11,1406),(11,1407),(11,1408),(11,1409),(11,1410),
(12,1411),(12,1412),(12,1413),(12,1414),(12,1415),(12,1416),(12,1417),(12,1418),(12,1419),(12,1420),
(12,1421),(12,1422),(12,1423),(12,1424),(12,1425),(12,1426),(12,1427),(12,1428),(12,1429),(12,1430),
(12,1431),(12,1432),(12,1433),(12,1434),(12,1435),(12,1436),(12,1437),(12,1438),(12,1439),(12,1440),
(13,1441),(13,1442),(13,1443),(13,1444),(13,1445),(13,1446),(13,1447),(13,1448),(13,1449),(13,1450),
(13,1451),(13,1452),(13,1453),(13,1454),(13,1455),(13,1456),(13,1457),(13,1458),(13,1459),(13,1460);

-- DeckEntity
CREATE TABLE `decks` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) DEFAULT NULL,
  `owner_id` int(11) DEFAULT NULL,
  `metadata` text,
  `resources` varchar(255) DEFAULT NULL,
  `valid` tinyint(1) DEFAULT NULL,
  `updated` datetime DEFAULT NULL,
  `description` text,
  PRIMARY KEY (`id`)
);
-- The four starter templates of DeckTemplate (Connect gives "Growth Starter", the achievements the others) and the robots' decks.
-- RobotHard has a deck led by each resource for the tower generator's themes.
INSERT INTO `decks` (`id`,`name`,`owner_id`,`metadata`,`resources`,`valid`,`updated`,`description`) VALUES
(1,'Growth Starter',1,NULL,'GROWTH,ORDER,ENERGY,DECAY',1,'2024-01-01 00:00:00','A starter deck of growth scrolls.'),
(2,'Order Starter',1,NULL,'ORDER,GROWTH,ENERGY,DECAY',1,'2024-01-01 00:00:00','A starter deck of order scrolls.'),
(3,'Energy Starter',1,NULL,'ENERGY,GROWTH,ORDER,DECAY',1,'2024-01-01 00:00:00','A starter deck of energy scrolls.'),
(4,'Decay Starter',1,NULL,'GROWTH,DECAY,ORDER,ENERGY',1,'2024-01-01 00:00:00','A starter deck of decay scrolls.'),
(5,'Growth',3,NULL,'GROWTH',0,'2024-01-01 00:00:00',NULL),
(6,'Order',4,NULL,'ORDER',0,'2024-01-01 00:00:00',NULL),
(7,'Growth',5,NULL,'GROWTH',0,'2024-01-01 00:00:00',NULL),
(8,'Order',5,NULL,'ORDER',0,'2024-01-01 00:00:00',NULL),
(9,'Energy',5,NULL,'ENERGY',0,'2024-01-01 00:00:00',NULL),
(10,'Decay',5,NULL,'DECAY',0,'2024-01-01 00:00:00',NULL),
(11,'Tower',7,NULL,'ENERGY',0,'2024-01-01 00:00:00',NULL),
(12,'Adventure',8,NULL,'DECAY',0,'2024-01-01 00:00:00',NULL),
(13,'master',6,NULL,'ORDER',0,'2024-01-01 00:00:00',NULL);

-- FriendBlock (service/friend/FriendStore): one user ignoring another, by user uuid
CREATE TABLE `friend_blocks` (
  `blocking_user_id` varchar(255) NOT NULL,
  `target_user_id` varchar(255) NOT NULL,
  PRIMARY KEY (`blocking_user_id`,`target_user_id`)
);

-- FriendRequest (service/friend/FriendStore): an accepted request is a friendship
CREATE TABLE `friend_requests` (
  `id` varchar(255) NOT NULL,
  `requesting_user_id` varchar(255) DEFAULT NULL,
  `target_user_id` varchar(255) DEFAULT NULL,
  `status` enum('PENDING','ACCEPTED','DECLINED','CANCELED') DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- GamePlayerStat
CREATE TABLE `game_player_stats` (
  `game_id` bigint(20) NOT NULL,
  `profile_id` int(11) NOT NULL,
  `win` tinyint(1) DEFAULT NULL,
  `surrender_state` enum('NO_SURRENDER','USER','TIMEOUT','INVALID_DECK','SYSTEM') DEFAULT NULL,
  `dealt_idol_damage` smallint(6) DEFAULT NULL,
  `dealt_unit_damage` smallint(6) DEFAULT NULL,
  `units_played` smallint(6) DEFAULT NULL,
  `spells_played` smallint(6) DEFAULT NULL,
  `enchantments_played` smallint(6) DEFAULT NULL,
  `scrolls_drawn` smallint(6) DEFAULT NULL,
  `time_ms` int(11) DEFAULT NULL,
  `most_damage_unit` smallint(6) DEFAULT NULL,
  `most_damage_unit_id` bigint(20) DEFAULT NULL,
  `resource_types` varchar(255) DEFAULT NULL,
  `deck_id` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`game_id`,`profile_id`)
);

-- GameRatingEntity
CREATE TABLE `game_rating` (
  `game_id` bigint(20) NOT NULL,
  `profile_id` int(11) NOT NULL,
  `rating` tinyint(4) DEFAULT NULL,
  `timestamp` datetime DEFAULT NULL,
  PRIMARY KEY (`game_id`,`profile_id`)
);

-- GameReplayEntity
CREATE TABLE `game_replays` (
  `game_id` bigint(20) NOT NULL,
  `white_profile_id` int(11) DEFAULT NULL,
  `black_profile_id` int(11) DEFAULT NULL,
  `white_name` varchar(255) DEFAULT NULL,
  `black_name` varchar(255) DEFAULT NULL,
  `game_type` enum('SP_TUTORIAL','SP_QUICKMATCH','SP_ADVENTUREMATCH','SP_LABMATCH','SP_TOWERMATCH','MP_QUICKMATCH','MP_UNRANKED','MP_RANKED','MP_LIMITED','OTHER') DEFAULT NULL,
  `winner_profile_id` int(11) DEFAULT NULL,
  `server_id` varchar(255) DEFAULT NULL,
  `is_public` tinyint(1) DEFAULT NULL,
  `ts` datetime DEFAULT NULL,
  PRIMARY KEY (`game_id`)
);

-- GameStat
CREATE TABLE `game_stats` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `white_profile_id` int(11) DEFAULT NULL,
  `black_profile_id` int(11) DEFAULT NULL,
  `game_type` enum('SP_TUTORIAL','SP_QUICKMATCH','SP_ADVENTUREMATCH','SP_LABMATCH','SP_TOWERMATCH','MP_QUICKMATCH','MP_UNRANKED','MP_RANKED','MP_LIMITED','OTHER') DEFAULT NULL,
  `ts` datetime DEFAULT NULL,
  `server_id` varchar(255) DEFAULT NULL,
  `custom_game_id` int(11) DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- GiftCodeEntity
CREATE TABLE `gift_codes` (
  `code` text NOT NULL,
  `item_type` enum('CARD_FACE_DOWN','CARD_PACK','CARD_PACK_NEW','CARD_DECAY','CARD_ORDER','CARD_GROWTH','CARD_ENERGY','CARD_FACE_UP','DECK','AVATAR','AVATAR_OUTFIT','IDOL','BUNDLE','LIMITED_ENTRANCE_FEE') DEFAULT NULL,
  `ref_id` bigint(20) DEFAULT NULL,
  `profile_id` int(11) DEFAULT NULL,
  `claimed` datetime DEFAULT NULL,
  `description` text,
  PRIMARY KEY (`code`)
);

-- GoldRewardEntity
CREATE TABLE `gold_rewards` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `game_id` bigint(20) DEFAULT NULL,
  `profile_id` int(11) DEFAULT NULL,
  `type` varchar(255) DEFAULT NULL,
  `amount` int(11) DEFAULT NULL,
  `ts` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- HintEntity
CREATE TABLE `hints` (
  `id` smallint(6) NOT NULL AUTO_INCREMENT,
  `hint` text,
  PRIMARY KEY (`id`)
);
INSERT INTO `hints` (`id`,`hint`) VALUES
(1,'Sacrifice a scroll each turn to gain a resource or to draw scrolls.'),
(2,'A unit attacks when its countdown reaches zero.'),
(3,'Destroy three of the five idols to win.');

-- IdolSetupEntity
CREATE TABLE `idol_setups` (
  `profile_id` int(11) NOT NULL,
  `type` enum('DEFAULT','SP','MP') DEFAULT NULL,
  `idol1` smallint(6) DEFAULT NULL,
  `idol2` smallint(6) DEFAULT NULL,
  `idol3` smallint(6) DEFAULT NULL,
  `idol4` smallint(6) DEFAULT NULL,
  `idol5` smallint(6) DEFAULT NULL,
  PRIMARY KEY (`profile_id`)
);

-- IdolTypeEntity
CREATE TABLE `idol_types` (
  `id` smallint(6) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) DEFAULT NULL,
  `type` enum('COMMON','UNLOCKABLE','STORE') DEFAULT NULL,
  `filename` varchar(255) DEFAULT NULL,
  `cost_multiplier` double DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- Id 1 is every new idol setup's default.
INSERT INTO `idol_types` (`id`,`name`,`type`,`filename`,`cost_multiplier`) VALUES
(1,'Stone','COMMON','idol_stone.png',1.0),
(2,'Oak','UNLOCKABLE','idol_oak.png',1.0),
(3,'Iron','STORE','idol_iron.png',1.0),
(4,'Glass','STORE','idol_glass.png',1.0),
(5,'Bone','STORE','idol_bone.png',1.5);

-- IdolUnlockEntity
CREATE TABLE `idol_unlocks` (
  `profile_id` int(11) NOT NULL,
  `idol_type_id` smallint(6) NOT NULL,
  PRIMARY KEY (`profile_id`,`idol_type_id`)
);

-- Image
CREATE TABLE `images` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `data` longblob,
  `hash` varchar(255) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- Card 1's art, as ImportGraphics stores it (served over HTTP at /img/1 and /anim/1).
INSERT INTO `images` (`id`,`data`,`hash`) VALUES
(1,0x89504E470D0A1A0A0000000D4948445200000002000000020802000000FDD49A730000001049444154789C634898E606440C100A00230604F15C6346510000000049454E44AE426082,'d5d88265d44e06411536ca596e37d375');

-- JobEntity
CREATE TABLE `jobs` (
  `id` varchar(255) NOT NULL,
  `interval_seconds` int(11) DEFAULT NULL,
  `next_update` datetime DEFAULT NULL,
  `trigger_count` int(11) DEFAULT NULL,
  `state` int(11) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- The JOBS role threads. A NULL next_update runs the job at once.
INSERT INTO `jobs` (`id`,`interval_seconds`,`next_update`,`trigger_count`,`state`) VALUES
('daily_trial',86400,NULL,0,0),
('moderator_service',60,NULL,0,0),
('rating_decay',604800,NULL,0,0),
('store_idols',86400,NULL,0,0),
('tower_generation',3600,NULL,0,0),
('weekly_winners',600,NULL,0,0);

-- LabEntryEntity
CREATE TABLE `lab_entries` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `custom_deck_id` bigint(20) DEFAULT NULL,
  `wins` int(11) DEFAULT NULL,
  `losses` int(11) DEFAULT NULL,
  `state` enum('CREATED','ACTIVE','USED') DEFAULT NULL,
  `claimed` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
INSERT INTO `lab_entries` (`id`,`profile_id`,`custom_deck_id`,`wins`,`losses`,`state`,`claimed`) VALUES
(1,1,1,0,0,'ACTIVE',0);

-- LimitedEntity
CREATE TABLE `limited` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `seed` bigint(20) DEFAULT NULL,
  `wins` int(11) DEFAULT NULL,
  `games_left` tinyint(4) DEFAULT NULL,
  `claimed` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- LimitedCollectionEntity
CREATE TABLE `limited_collection` (
  `limited_id` bigint(20) NOT NULL,
  `card_id` bigint(20) NOT NULL,
  PRIMARY KEY (`limited_id`,`card_id`)
);

-- LimitedDeckEntity
CREATE TABLE `limited_deck` (
  `limited_id` bigint(20) NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `metadata` text,
  `resources` varchar(255) DEFAULT NULL,
  `updated` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`limited_id`)
);

-- LimitedDeckCardEntity
CREATE TABLE `limited_deck_card` (
  `limited_id` bigint(20) NOT NULL,
  `card_id` bigint(20) NOT NULL,
  PRIMARY KEY (`limited_id`,`card_id`)
);

-- LoginLogEntity
CREATE TABLE `login_log` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `ts` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- LoginNetworkStore (by column name)
CREATE TABLE `login_networks` (
  `profile_id` int(11) NOT NULL,
  `network_hash` varchar(255) NOT NULL,
  `first_seen` bigint(20) DEFAULT NULL,
  `last_seen` bigint(20) DEFAULT NULL,
  `logins` int(11) DEFAULT NULL,
  PRIMARY KEY (`profile_id`,`network_hash`)
);

-- MarketplaceOfferEntity
CREATE TABLE `marketplace_offers` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `card_id` bigint(20) DEFAULT NULL,
  `seller_id` int(11) DEFAULT NULL,
  `price` int(11) DEFAULT NULL,
  `expires_at` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- MarketplaceTransaction
CREATE TABLE `marketplace_transactions` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `seller_id` int(11) DEFAULT NULL,
  `buyer_id` int(11) DEFAULT NULL,
  `card_id` bigint(20) DEFAULT NULL,
  `card_type_id` smallint(6) DEFAULT NULL,
  `level` tinyint(4) DEFAULT NULL,
  `sell_price` int(11) DEFAULT NULL,
  `fee` int(11) DEFAULT NULL,
  `claimed` tinyint(1) DEFAULT NULL,
  `ts` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- MessageEntity
CREATE TABLE `messages` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `type` enum('GROWTH_START_DECK','ORDER_START_DECK','ENERGY_START_DECK','DECAY_START_DECK','SOLD_MARKET_SCROLLS','COLLECT_LAB_REWARD') DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- ModLogEntity
CREATE TABLE `mod_log` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `cmd` text,
  `date` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- MuteEntity
CREATE TABLE `mutes` (
  `profile_id` int(11) NOT NULL,
  `expires` datetime DEFAULT NULL,
  `restricted` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`profile_id`)
);

-- ProfileData
CREATE TABLE `profile_data` (
  `profile_id` int(11) NOT NULL,
  `gold` int(11) DEFAULT NULL,
  `real_quick` int(11) DEFAULT NULL,
  `real_ranked` int(11) DEFAULT NULL,
  `alpha_ranked` float DEFAULT NULL,
  `starter_deck_version` tinyint(4) DEFAULT NULL,
  `spectate_permission` enum('DISALLOW','ALLOW','ALLOW_CHAT') DEFAULT NULL,
  `accept_trades` tinyint(1) DEFAULT NULL,
  `accept_challenges` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`profile_id`)
);

-- Profile
CREATE TABLE `profiles` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `uuid` varchar(255) DEFAULT NULL,
  `user_uuid` varchar(255) DEFAULT NULL,
  `name` varchar(255) DEFAULT NULL,
  `admin_role` enum('None','System','Moderator','Admin') DEFAULT NULL,
  `login_date` datetime DEFAULT NULL,
  `created` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- System profiles the code finds by uuid (ProfileUtil, AiUtil robot names, "@marketplace"). None of them signs in, so no accounts.
INSERT INTO `profiles` (`id`,`uuid`,`user_uuid`,`name`,`admin_role`,`login_date`,`created`) VALUES
(1,'DeckTemplate','DeckTemplate','DeckTemplate','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(2,'Robot','Robot','Robot','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(3,'RobotEasy','RobotEasy','RobotEasy','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(4,'RobotMedium','RobotMedium','RobotMedium','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(5,'RobotHard','RobotHard','RobotHard','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(6,'RobotTutorial','RobotTutorial','RobotTutorial','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(7,'RobotTower','RobotTower','RobotTower','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(8,'RobotAdventure','RobotAdventure','RobotAdventure','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(9,'Shopkeeper','Shopkeeper','Shopkeeper','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(10,'Upgrade','Upgrade','Upgrade','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(11,'@limited','@limited','@limited','System','2024-01-01 00:00:00','2024-01-01 00:00:00'),
(12,'@marketplace','@marketplace','@marketplace','System','2024-01-01 00:00:00','2024-01-01 00:00:00');

-- ReportEntity
CREATE TABLE `reports` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `reporter_id` int(11) DEFAULT NULL,
  `reported_id` int(11) DEFAULT NULL,
  `reason` text,
  `ts` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
);

-- RuleDescEntity
CREATE TABLE `rule_descs` (
  `name` varchar(255) NOT NULL,
  `displayName` varchar(255) DEFAULT NULL,
  `description` text,
  `isPassive` tinyint(1) DEFAULT NULL,
  PRIMARY KEY (`name`)
);
INSERT INTO `rule_descs` (`name`,`displayName`,`description`,`isPassive`) VALUES
('AttackForward','Attack','Attacks the tile in front of it.',1),
('AttackForwardRanged','Ranged attack','Attacks the first unit in its row.',1),
('Move','Move','Can move one tile.',1),
('Haste','Haste','Its countdown is zero when it enters the board.',0),
('SummonWolf','Summon wolf','When its countdown is zero it can call a wolf to an empty tile next to it.',0),
('Quake','Quake','Deals damage to every creature and structure, more to structures.',0),
('IronWhip','Iron whip','Deals 1 damage to a unit, lowers its countdown and raises its attack this turn.',0),
('LocklingBrood','Fragile','It is destroyed when a spell or enchantment targets it.',0),
('MonstrosityModifier','Monstrous','Its attack rises for each monstrosity next to it and falls for each other creature next to it.',0);
INSERT INTO `rule_descs` (`name`,`displayName`,`description`,`isPassive`) VALUES
('BearPaw','Bear paw','Its unit gains attack, health and a shorter countdown.',0),
('CrownOfStrength','Crown of strength','Its unit gains health and attack and becomes a knight.',0),
('PlateArmor','Plate armor','Its unit gains armor and health.',0),
('DivineMark','Divine mark','A mark that acts when its unit leaves the board.',0),
('MetalHeart','Metal heart','Its creature becomes an automaton.',0),
('Overdrive','Overdrive','Its structure acts sooner but takes damage each turn.',0),
('Arthritis','Arthritis','Its unit is hurt whenever it deals damage.',0),
('PoisonEnchantment','Poison enchantment','Its unit takes poison damage each turn.',0),
('NaturalAdvantage','Natural advantage','Gives a growth resource and draws a scroll.',0),
('Rumble','Rumble','Every enemy unit is struck.',0),
('Rallying','Rallying','Lowers the countdown of every own unit.',0),
('RoyalInspiration','Royal inspiration','Draws a knight, and a soldier under dominion.',0),
('SurgeDischarge','Surge discharge','Strikes random enemy units.',0),
('Necrogeddon','Necrogeddon','Turns every own creature into a husk.',0),
('RestlessBones','Restless bones','Own undead act sooner and strike harder.',0);

-- ServerGame
CREATE TABLE `server_games` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `server_id` varchar(255) DEFAULT NULL,
  `game_type` enum('SP_TUTORIAL','SP_QUICKMATCH','SP_ADVENTUREMATCH','SP_LABMATCH','SP_TOWERMATCH','MP_QUICKMATCH','MP_UNRANKED','MP_RANKED','MP_LIMITED','OTHER') DEFAULT NULL,
  `profile1` int(11) DEFAULT NULL,
  `profile2` int(11) DEFAULT NULL,
  `deck1` varchar(255) DEFAULT NULL,
  `deck2` varchar(255) DEFAULT NULL,
  `ts` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `setup_pipe_id` int(11) DEFAULT NULL,
  `additional_code` text,
  PRIMARY KEY (`id`)
);

-- ServerProfile
CREATE TABLE `server_profiles` (
  `profile_name` varchar(255) NOT NULL,
  `online_state` enum('LOBBY','GAME','SPECTATE') NOT NULL,
  `server_id` varchar(255) NOT NULL,
  `game_id` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`profile_name`,`online_state`,`server_id`)
);

-- Server
CREATE TABLE `servers` (
  `id` varchar(255) NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `roles` varchar(255) DEFAULT NULL,
  `cluster` varchar(255) DEFAULT NULL,
  `ip` varchar(255) DEFAULT NULL,
  `port` int(11) DEFAULT NULL,
  `connection_count` int(11) DEFAULT NULL,
  `average_load` double DEFAULT NULL,
  `last_update` datetime DEFAULT NULL,
  `version` varchar(255) DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- This node (scrolls.node.id=test-server). The game port is the client's default 8081; the resource (HTTP) port is port + 1 = 8082.
INSERT INTO `servers` (`id`,`name`,`roles`,`cluster`,`ip`,`port`,`connection_count`,`average_load`,`last_update`,`version`) VALUES
('test-server','Test server','LOBBY,GAME,RESOURCE,LOOKUP,JOBS','local','127.0.0.1',8081,0,0.0,'2024-01-01 00:00:00','3.0.0');

-- SetupPipeEntity
CREATE TABLE `setup_pipes` (
  `id` int(11) NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `code` text,
  PRIMARY KEY (`id`)
);
-- Found by name: <difficulty>_ai (quick match), lab, adventure, custom_game and the lower-cased multiplayer game types;
-- by id: the tower levels. The daily trial job replaces the code of the daily pipes.
INSERT INTO `setup_pipes` (`id`,`name`,`code`) VALUES
(1,'easy_ai','ai(easy)'),
(2,'medium_ai','ai(medium)'),
(3,'hard_ai','ai(hard)'),
(4,'tutorial_ai','ai(tutorial)'),
(5,'none_ai','ai(none)'),
(6,'lab','ai(hard);borrowLabDeck(P2);labEnd'),
(7,'adventure','ai(easy);adventureEnd'),
(8,'custom_game',''),
(9,'mp_quickmatch',''),
(10,'mp_ranked',''),
(11,'mp_unranked',''),
(12,'mp_limited','limitedDeck(P1);limitedDeck(P2);limitedEnd'),
(20,'tutorial_1','ai(tutorial);starts(P1);deck(P1,1,2,3,4,5,16,20,24,1,2,3,4,5,16,20,24,1,2,3,4);deck(P2,17,18,19,21,17,18,19,21,17,18,19,21,17,18,19,21,17,18,19,21);gold(50);towerEnd'),
(21,'trial_1','ai(easy);gold(50);cardReward(Kinfolk Brave,Beast Rat);towerEnd'),
(22,'trial_2','ai(medium);gold(100);towerEnd'),
(30,'daily_easy','ai(easy,Daily Easy);starts(P1);gold(50);towerEnd'),
(31,'daily_medium','ai(medium,Daily Medium);starts(P1);gold(100);towerEnd'),
(32,'daily_hard','ai(hard,Daily Hard);starts(P1);gold(150);towerEnd');

-- BundleEntity
CREATE TABLE `store_bundles` (
  `id` bigint(20) NOT NULL,
  `part_id` bigint(20) NOT NULL,
  `item_type` enum('CARD_FACE_DOWN','CARD_PACK','CARD_PACK_NEW','CARD_DECAY','CARD_ORDER','CARD_GROWTH','CARD_ENERGY','CARD_FACE_UP','DECK','AVATAR','AVATAR_OUTFIT','IDOL','BUNDLE','LIMITED_ENTRANCE_FEE') DEFAULT NULL,
  `ref_id` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`id`,`part_id`)
);

-- StoreItemTypeEntity
CREATE TABLE `store_item_types` (
  `id` enum('CARD_FACE_DOWN','CARD_PACK','CARD_PACK_NEW','CARD_DECAY','CARD_ORDER','CARD_GROWTH','CARD_ENERGY','CARD_FACE_UP','DECK','AVATAR','AVATAR_OUTFIT','IDOL','BUNDLE','LIMITED_ENTRANCE_FEE') NOT NULL,
  `name` varchar(255) DEFAULT NULL,
  `description` text,
  PRIMARY KEY (`id`)
);
INSERT INTO `store_item_types` (`id`,`name`,`description`) VALUES
('CARD_FACE_DOWN','Random scroll','One scroll of any kind.'),
('CARD_PACK','Scroll pack','Ten scrolls: seven common, two uncommon, one rare.'),
('CARD_PACK_NEW','New scroll pack','A scroll pack with scrolls of the latest set.'),
('CARD_DECAY','Decay scroll','One decay scroll.'),
('CARD_ORDER','Order scroll','One order scroll.'),
('CARD_GROWTH','Growth scroll','One growth scroll.'),
('CARD_ENERGY','Energy scroll','One energy scroll.'),
('CARD_FACE_UP','Scroll','The scroll shown.'),
('DECK','Deck','A ready deck.'),
('AVATAR','Avatar part','A part for your avatar.'),
('AVATAR_OUTFIT','Outfit','A whole avatar outfit.'),
('IDOL','Idol','An idol look.'),
('BUNDLE','Bundle','Several items together.'),
('LIMITED_ENTRANCE_FEE','Limited entry','Entry to a limited run.');

-- StoreItemEntity
CREATE TABLE `store_items` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `item_type` enum('CARD_FACE_DOWN','CARD_PACK','CARD_PACK_NEW','CARD_DECAY','CARD_ORDER','CARD_GROWTH','CARD_ENERGY','CARD_FACE_UP','DECK','AVATAR','AVATAR_OUTFIT','IDOL','BUNDLE','LIMITED_ENTRANCE_FEE') DEFAULT NULL,
  `ref_id` bigint(20) DEFAULT NULL,
  `cost_gold` int(11) DEFAULT NULL,
  `profile_id` int(11) DEFAULT NULL,
  `expires` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);
-- Items for everyone (profile_id NULL). The store_idols job adds the idols; personal scrolls and avatar items are made per profile.
INSERT INTO `store_items` (`id`,`item_type`,`ref_id`,`cost_gold`,`profile_id`,`expires`) VALUES
(1,'CARD_FACE_DOWN',NULL,100,NULL,NULL),
(2,'CARD_PACK',NULL,1000,NULL,NULL),
(3,'CARD_DECAY',NULL,150,NULL,NULL),
(4,'CARD_ORDER',NULL,150,NULL,NULL),
(5,'CARD_GROWTH',NULL,150,NULL,NULL),
(6,'CARD_ENERGY',NULL,150,NULL,NULL),
(7,'DECK',4,2000,NULL,NULL),
(8,'LIMITED_ENTRANCE_FEE',NULL,500,NULL,NULL);

-- StoreItemPurchaseEntity
CREATE TABLE `store_items_purchases` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `item_id` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- MappedStringEntity
CREATE TABLE `string_map` (
  `key` varchar(255) NOT NULL,
  `value` text,
  PRIMARY KEY (`key`)
);

-- TournamentStore (by column name)
CREATE TABLE `tournament_entrants` (
  `tournament_id` bigint(20) NOT NULL,
  `profile_id` int(11) NOT NULL,
  `signed_up_at` bigint(20) NOT NULL,
  `checked_in_at` bigint(20) DEFAULT NULL,
  `deck_name` varchar(255) DEFAULT NULL,
  `deck` text,
  `sideboard` text,
  `fee_paid` int(11) NOT NULL,
  `refunded` int(11) NOT NULL,
  `place` int(11) DEFAULT NULL,
  `series_won` int(11) NOT NULL,
  `prize` int(11) NOT NULL,
  PRIMARY KEY (`tournament_id`,`profile_id`)
);

-- TournamentStore (by column name)
CREATE TABLE `tournament_games` (
  `game_id` bigint(20) NOT NULL,
  `tournament_id` bigint(20) NOT NULL,
  `match_no` int(11) NOT NULL,
  `game_no` int(11) NOT NULL,
  `winner_id` int(11) DEFAULT NULL,
  PRIMARY KEY (`game_id`)
);

-- TournamentStore (by column name)
CREATE TABLE `tournament_profiles` (
  `profile_id` int(11) NOT NULL,
  `hide_necklace` tinyint(1) NOT NULL DEFAULT '0',
  PRIMARY KEY (`profile_id`)
);

-- TournamentStore (by column name)
CREATE TABLE `tournaments` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `signup_at` bigint(20) NOT NULL,
  `checkin_at` bigint(20) NOT NULL,
  `starts_at` bigint(20) NOT NULL,
  `state` varchar(16) NOT NULL,
  `players` int(11) NOT NULL,
  `pool` int(11) NOT NULL,
  `note` text,
  `finished_at` bigint(20) DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- TowerDailyEntity
CREATE TABLE `tower_daily` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `difficulty` enum('TUTORIAL','EASY','MEDIUM','HARD') DEFAULT NULL,
  `code` text,
  `date_used` datetime DEFAULT NULL,
  `description` text,
  PRIMARY KEY (`id`)
);
-- Two unused trials per difficulty: the daily trial job takes one a day, the tower generator makes more when none is left.
INSERT INTO `tower_daily` (`id`,`difficulty`,`code`,`date_used`,`description`) VALUES
(1,'EASY','ai(easy,Daily Easy);starts(P1);gold(50);dailySeed(1);towerEnd',NULL,'A lone easy robot.'),
(2,'EASY','ai(easy,Daily Easy);starts(P1);gold(50);dailySeed(2);towerEnd',NULL,'A lone easy robot.'),
(3,'MEDIUM','ai(medium,Daily Medium);starts(P1);gold(100);dailySeed(3);towerEnd',NULL,'A lone medium robot.'),
(4,'MEDIUM','ai(medium,Daily Medium);starts(P1);gold(100);dailySeed(4);towerEnd',NULL,'A lone medium robot.'),
(5,'HARD','ai(hard,Daily Hard);starts(P1);gold(150);dailySeed(5);towerEnd',NULL,'A lone hard robot.'),
(6,'HARD','ai(hard,Daily Hard);starts(P1);gold(150);dailySeed(6);towerEnd',NULL,'A lone hard robot.');

-- TowerLevelEntity
CREATE TABLE `tower_levels` (
  `id` int(11) NOT NULL,
  `setup_pipe_id` int(11) DEFAULT NULL,
  `name` varchar(255) DEFAULT NULL,
  `deck_name` varchar(255) DEFAULT NULL,
  `levelDifficulty` enum('TUTORIAL','EASY','MEDIUM','HARD') DEFAULT NULL,
  `type` enum('TRIAL','TUTORIAL','DAILY') DEFAULT NULL,
  `description` text,
  `flavour` text,
  `sort_id` float DEFAULT NULL,
  PRIMARY KEY (`id`)
);
INSERT INTO `tower_levels` (`id`,`setup_pipe_id`,`name`,`deck_name`,`levelDifficulty`,`type`,`description`,`flavour`,`sort_id`) VALUES
(1,20,'First steps',NULL,'TUTORIAL','TUTORIAL','Learn to play a scroll and to attack.',NULL,1.0),
(2,21,'Training ground',NULL,'EASY','TRIAL','Beat an easy robot.',NULL,2.0),
(3,22,'Old bridge',NULL,'MEDIUM','TRIAL','Beat a stronger robot.',NULL,3.0),
(4,30,'Daily trial',NULL,'EASY','DAILY','Today''s easy trial.',NULL,10.0),
(5,31,'Daily trial',NULL,'MEDIUM','DAILY','Today''s medium trial.',NULL,11.0),
(6,32,'Daily trial',NULL,'HARD','DAILY','Today''s hard trial.',NULL,12.0);

-- TowerUnlockEntity
CREATE TABLE `tower_unlocks` (
  `profile_id` int(11) NOT NULL,
  `level_id` int(11) NOT NULL,
  PRIMARY KEY (`profile_id`,`level_id`)
);

-- VarEntity
CREATE TABLE `vars` (
  `key` varchar(255) NOT NULL,
  `value` text,
  PRIMARY KEY (`key`)
);
-- Every key Vars reads (Vars.Test calls each getter at start), the weekly rewards and the lab limit.
INSERT INTO `vars` (`key`,`value`) VALUES
('ai_use_experimental','0'),
('card_face_up_latest_set','false'),
('card_face_up_refresh_days','1'),
('gold_transfer_fee','0.1'),
('lab_remove_after_num_losses','3'),
('latest_set','1'),
('limited_rare_probability','0.1'),
('limited_uncommon_probability','0.3'),
('logging_enabled','true'),
('marketplace_offers_per_profile','20'),
('news','Welcome to the test server.'),
('only_moderators','false'),
('player_ensure_all_cards','false'),
('rating_match_additional_diff_per_second','6'),
('rating_match_initial_diff','50'),
('reward_daily_easy','50'),
('reward_daily_hard','150'),
('reward_daily_medium','100'),
('reward_idol_ai','2'),
('reward_idol_multi','5'),
('reward_loss_easy','5'),
('reward_loss_hard','10'),
('reward_loss_medium','8'),
('reward_loss_multi','15'),
('reward_match_completion','10'),
('reward_min_time_for_completion_seconds','60'),
('reward_multiplier_all','1.0'),
('reward_per_lab_win','20'),
('reward_target_ideal_match_seconds','600'),
('reward_target_long_match_seconds','1200'),
('reward_time_const_multiplier','0.8'),
('reward_time_rand_multiplier','0.4'),
('reward_win_easy','20'),
('reward_win_hard','40'),
('reward_win_medium','30'),
('reward_win_multi','60'),
('season_next','1'),
('season_weeks','4'),
('start_gold','500'),
('starter_deck_version','1'),
('store_avatarpart_price_gold','200'),
('store_avatarpart_refresh_days','7'),
('store_idol_price_gold','300'),
('store_outfit_price_gold','400'),
('store_outfit_refresh_days','7'),
('weekly_day','1'),
('weekly_first_reward','300'),
('weekly_hour','20'),
('weekly_most_wins_reward','150'),
('weekly_second_reward','200'),
('weekly_third_reward','100');

-- WeeklyWinner
CREATE TABLE `weekly_winners` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `profile_id` int(11) DEFAULT NULL,
  `week` int(11) DEFAULT NULL,
  `win_type` enum('GOLD','SILVER','BRONZE','MOST_WINS') DEFAULT NULL,
  PRIMARY KEY (`id`)
);

-- WhisperEntity
CREATE TABLE `whisper` (
  `id` bigint(20) NOT NULL AUTO_INCREMENT,
  `from_profile_id` int(11) DEFAULT NULL,
  `to_profile_id` int(11) DEFAULT NULL,
  `text` text,
  `sent` datetime DEFAULT NULL,
  PRIMARY KEY (`id`)
);
