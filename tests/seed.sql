-- A small seed of master data and orders: line VW-A of factory F1 holds four orders,
-- car 1003 abnormal, car 1002 to be released empty; model Lavida's seat has two parts.
TRUNCATE dbo.g_sn_tray, dbo.g_workorder_sn, dbo.g_workorder_detail, dbo.g_workorder, dbo.g_tray_status,
    dbo.g_vw_order_detail, dbo.g_vw_order, dbo.sys_model_prodinfo, dbo.sys_bom_detail, dbo.sys_bom,
    dbo.sys_part, dbo.sys_model, dbo.sys_model_type, dbo.sys_enum, dbo.g_tray, dbo.sys_shift,
    dbo.sys_cust_pdline RESTART IDENTITY;

INSERT INTO dbo.sys_cust_pdline VALUES (1, 'VW-A', '前排座椅', 'S1', 4, 'Y'), (2, 'VW-B', '停用', 'S2', 4, 'N');
INSERT INTO dbo.sys_model_type VALUES (1, '轿车', 'Y');
INSERT INTO dbo.sys_model VALUES (1, 'Lavida', 'LAV', 'SD', 1, 'Y');
INSERT INTO dbo.sys_part VALUES
    (1, 'LAV-SEAT', NULL, '朗逸座椅', NULL, 1, 'S'),
    (2, 'LAV-FL', NULL, '左前座', 'L', 1, 'P'),
    (3, 'LAV-FR', '3C-LAV-FR', '右前座', 'R', 1, 'P');
INSERT INTO dbo.sys_bom VALUES (1, 1);
INSERT INTO dbo.sys_bom_detail VALUES (1, 2), (1, 3);
INSERT INTO dbo.sys_enum VALUES ('sys_part_location', 'L', '左前'), ('sys_part_location', 'R', '右前');
INSERT INTO dbo.g_tray VALUES (1, 'L', '左前托盘', 1, 'L'), (2, 'R', '右前托盘', 2, 'R');
INSERT INTO dbo.sys_shift VALUES ('A', '早班', 'Y'), ('B', '中班', 'Y'), ('C', '夜班', 'N');
INSERT INTO dbo.sys_model_prodinfo VALUES
    (1, 'Y', 'Y', 'Y', 'Barcode.btw', 'TrayPage.xls', 'InspPage.xls', 1, 1, 1, 1, 10, 13, '★');

INSERT INTO dbo.g_vw_order (order_seq, car_no, model_part_id, status, cust_pdline, factory_id, site, knr, error_message) VALUES
    ('S001', 1001, 1, 1, 'VW-A', 'F1', 'S1', 'K1001', NULL),
    ('S002', 1002, 1, 3, 'VW-A', 'F1', 'S1', 'K1002', NULL),
    ('S003', 1003, 1, -1, 'VW-A', 'F1', 'S1', 'K1003', '零件号 LAV-XX 不存在'),
    ('S004', 1004, 1, 1, 'VW-A', 'F1', 'S1', 'K1004', NULL);
INSERT INTO dbo.g_vw_order_detail VALUES
    (1, 'LAV-FL', 'N'), (1, 'LAV-FR', 'Y'), (2, 'LAV-FL', 'N'), (2, 'LAV-FR', 'N'),
    (3, 'LAV-FL', 'N'), (3, 'LAV-XX', 'N'), (4, 'LAV-FL', 'N'), (4, 'LAV-FR', 'N');
