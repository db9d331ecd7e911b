-- The web database (SQL Server in production), in PostgreSQL's dialect: the tables and columns
-- that the project's SQL uses.
-- SQL Server's default collation compares text without case; a column whose comparison the code
-- leaves to that uses case_blind (PostgreSQL 15 can't LIKE such a column; none is LIKE'd).
CREATE COLLATION IF NOT EXISTS case_blind (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
CREATE TABLE IF NOT EXISTS sysGroup (
  Group_ID varchar(20) PRIMARY KEY,
  Parent_Group_ID varchar(20),
  Name varchar(50)
);
CREATE TABLE IF NOT EXISTS sysUser (
  ID varchar(20) PRIMARY KEY,
  Acunt varchar(20) NOT NULL UNIQUE,
  Password varchar(100) NOT NULL,
  Name varchar(50),
  Group_ID varchar(20),
  On_Work_Flag boolean NOT NULL DEFAULT true,
  Track_Flag boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS MenuM (
  Function_ID varchar(20) PRIMARY KEY,
  Parent_ID varchar(20),
  Name varchar(50),
  Pic_Path varchar(200),
  Seq int,
  Path varchar(200)
);
CREATE TABLE IF NOT EXISTS PermissionM (
  Control_ID varchar(20) NOT NULL,
  Function_ID varchar(20) NOT NULL,
  PRIMARY KEY (Control_ID, Function_ID)
);
CREATE TABLE IF NOT EXISTS sysConfig (
  Name varchar(50) PRIMARY KEY,
  Value varchar(200)
);
CREATE TABLE IF NOT EXISTS sysUserTrack (
  User_ID varchar(20),
  Track_Time timestamp,
  Action varchar(400)
);
CREATE TABLE IF NOT EXISTS sysLog (
  Program varchar(100),
  Message text,
  Log_Time timestamp
);
CREATE TABLE IF NOT EXISTS sub_recm (
  kind varchar(4),
  rec_nbr varchar(20) PRIMARY KEY,
  keyin_date timestamp,
  document_ctl varchar(1),
  vendor_id varchar(20),
  vendor_name varchar(60),
  modifier varchar(20),
  modify_date timestamp,
  naj_offcut_weight numeric,
  posted_flag varchar(1),
  erp_rec_nbr varchar(20)
);
CREATE TABLE IF NOT EXISTS sub_recd (
  kind varchar(4),
  rec_nbr varchar(20),
  rec_seq varchar(10),
  Barcode varchar(40),
  so_nbr varchar(20),
  so_seq varchar(10),
  doc_nbr varchar(20),
  doc_seq varchar(10),
  item_no varchar(40),
  item_name varchar(120),
  item_spk varchar(200),
  stockroom varchar(20),
  loc_no varchar(20),
  lot_nbr varchar(40),
  rec_unit varchar(10),
  rec_qty numeric,
  so_qty numeric,
  wait_qty numeric,
  modifier varchar(20),
  modify_date timestamp,
  naj_bar_qty numeric,
  naj_steel_no varchar(40),
  naj_offcut_share numeric
);
CREATE TABLE IF NOT EXISTS sfc_issm (
  web_nbr varchar(20),
  doc_type varchar(1),
  erp_posted_date timestamp,
  mo_nbr varchar(20),
  mo_nbr_step varchar(10),
  process_seq varchar(10),
  process_id varchar(20),
  work_center varchar(20),
  modifier varchar(20),
  modify_date timestamp,
  posted_flag varchar(1) COLLATE case_blind,
  posted_user varchar(20),
  posted_date timestamp,
  mo_qty numeric,
  release_qty numeric,
  finish_qty numeric,
  doc_date timestamp,
  hissue_date varchar(10)
);
CREATE TABLE IF NOT EXISTS sfc_issd (
  web_nbr varchar(20),
  web_seq varchar(10),
  item_no varchar(40),
  item_name varchar(120),
  item_spk varchar(200),
  item_unit varchar(10),
  naj_jit_yn varchar(1),
  stockroom varchar(20),
  stockroom_name varchar(60),
  loc_ctl varchar(1),
  loc_no varchar(20),
  trans_qty numeric,
  lot_nbr varchar(40),
  lot_ctl varchar(1),
  real_qty numeric,
  oh_qty numeric,
  issue_qty numeric,
  paid_iss_qty numeric,
  No_iss_qty numeric,
  aux_qty numeric,
  aux_unit varchar(10)
);
CREATE TABLE IF NOT EXISTS pur_rec (
  web_nbr varchar(20),
  web_seq varchar(10),
  rec_nbr varchar(20),
  rec_seq varchar(10),
  rec_date timestamp,
  item_no varchar(40),
  item_name varchar(120),
  item_spk varchar(200),
  stockroom varchar(20),
  lot_nbr varchar(40),
  loc_no varchar(20),
  item_unit varchar(10),
  trans_qty numeric,
  real_qty numeric,
  vendor_id varchar(20),
  iqc_qty numeric
);
CREATE TABLE IF NOT EXISTS inv_trans_mst (
  kind varchar(4),
  web_nbr varchar(20),
  erp_posted_date timestamp,
  modifier varchar(20),
  modify_date timestamp,
  posted_flag varchar(1),
  posted_user varchar(20),
  posted_date timestamp,
  erp_rec_nbr varchar(20)
);
CREATE TABLE IF NOT EXISTS inv_trans_detail (
  kind varchar(4),
  web_nbr varchar(20),
  web_seq varchar(10),
  inv_nbr varchar(20),
  inv_seq varchar(10),
  item_no varchar(40),
  item_name varchar(120),
  item_spk varchar(200),
  stockroom varchar(20),
  lot_nbr varchar(40),
  loc_no varchar(20),
  item_unit varchar(10),
  trans_qty numeric,
  pre_qty numeric,
  naj_jit_yn varchar(1)
);
CREATE TABLE IF NOT EXISTS inv_trans_rec (
  kind varchar(4),
  web_nbr varchar(20),
  web_seq varchar(10),
  rec_nbr varchar(20),
  rec_seq varchar(10),
  Rec_date timestamp,
  item_no varchar(40),
  item_name varchar(120),
  item_spk varchar(200),
  stockroom varchar(20),
  lot_nbr varchar(40),
  loc_no varchar(20),
  item_unit varchar(10),
  trans_qty numeric,
  pre_qty numeric,
  vendor_id varchar(20),
  iqc_qty numeric
);
CREATE TABLE IF NOT EXISTS pur_rec_mst (
  kind varchar(4),
  rec_nbr varchar(20),
  keyin_date timestamp,
  document_ctl varchar(1),
  vendor_id varchar(20),
  vendor_name varchar(100),
  modifier varchar(20),
  modify_date timestamp,
  posted_flag varchar(1),
  erp_rec_nbr varchar(20),
  PRIMARY KEY (kind, rec_nbr)
);
CREATE TABLE IF NOT EXISTS pur_rec_detail (
  kind varchar(4),
  rec_nbr varchar(20),
  rec_seq varchar(10),
  pur_nbr varchar(20),
  pur_seq varchar(10),
  doc_nbr varchar(20),
  doc_seq varchar(10),
  item_no varchar(30),
  item_name varchar(100),
  item_spk varchar(200),
  stockroom varchar(10),
  loc_no varchar(20),
  lot_nbr varchar(30),
  rec_unit varchar(10),
  rec_qty numeric,
  pur_qty numeric,
  wait_qty numeric,
  modifier varchar(20),
  modify_date timestamp,
  PRIMARY KEY (kind, rec_nbr, rec_seq)
);
