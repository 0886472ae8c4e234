-- The SQL Server stand-in's tables, as SelritorIntercept maps them, and the procedure's log.
CREATE TABLE fwm (id INT PRIMARY KEY, code NVARCHAR(50), qita NVARCHAR(200));
CREATE TABLE speinfo (pid INT PRIMARY KEY, type INT, ceptname NVARCHAR(50), ceptcontext NVARCHAR(500), creatdate DATETIME, updatedate DATETIME, islock BIT);
CREATE TABLE querylog (selnum NVARCHAR(10), code NVARCHAR(50), openid NVARCHAR(100), location NVARCHAR(100), querydate DATETIME);

INSERT INTO fwm VALUES (1, '10000000000001', '正品，示例涂料，2026年批次');
INSERT INTO fwm VALUES (2, '20000000000001', '正品，彩标商品');

-- type 0: the reply sentence for a product's ContestId; type 1: voice mode, the voice file after ':'.
INSERT INTO speinfo VALUES (104, 0, '特约企业', '{0}特约提示：本品已通过认证。', '2026-01-05 09:30:00', '2026-02-01 10:00:00', 0);
INSERT INTO speinfo VALUES (103, 1, '语音文件', 'voice:3001', '2026-01-05 09:30:00', '2026-01-05 09:30:00', 0);
