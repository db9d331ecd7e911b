-- Stand-in (stubs/): the ERP's database (Sybase ASE in production), in PostgreSQL's dialect:
-- the tables and columns that the project's SQL reads there.
CREATE TABLE IF NOT EXISTS naj_bas_action_print (
  user_id varchar(20),
  print_id varchar(20),
  print_def varchar(1),
  print_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS pur_purchase_master (
  pur_nbr varchar(20),
  vendor_id varchar(20),
  pur_head_status varchar(2)
);
CREATE TABLE IF NOT EXISTS pur_purchase_detail (
  pur_nbr varchar(20),
  pur_seq varchar(10),
  item_no varchar(30),
  pur_qty numeric,
  pur_unit varchar(10),
  stockroom varchar(10),
  rec_qty numeric,
  iqc_reject_qty numeric,
  rec_reject_qty numeric,
  plan_recv_date timestamp,
  pur_detail_status varchar(2),
  rs_type varchar(1),
  allow_qty_ctl varchar(1),
  overage_allow numeric
);
CREATE TABLE IF NOT EXISTS bas_item_master (
  item_no varchar(30),
  item_name varchar(100),
  item_spk varchar(200),
  lot_ctl varchar(1)
);
CREATE TABLE IF NOT EXISTS bas_item_planned (
  item_no varchar(30),
  required_operater varchar(1)
);
CREATE TABLE IF NOT EXISTS bas_vendor_master (
  vendor_id varchar(20),
  vendor_name_brief varchar(40),
  vendor_name varchar(100)
);
CREATE TABLE IF NOT EXISTS bas_stockroom (
  stockroom varchar(10),
  stockroom_name varchar(40),
  loc_ctl varchar(1)
);
CREATE TABLE IF NOT EXISTS bas_item_loc (
  item_no varchar(30),
  stockroom varchar(10),
  loc_no varchar(20),
  loc_default varchar(1),
  loc_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS bas_stockroom_loc (
  stockroom varchar(10),
  loc_no varchar(20),
  loc_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS bas_item_pur (
  item_no varchar(30),
  pur_unit varchar(10),
  pur_unit_rate numeric
);
CREATE TABLE IF NOT EXISTS bas_item_unit (
  item_unit varchar(10),
  item_unit_name varchar(40)
);
CREATE TABLE IF NOT EXISTS bas_calendar_detail (
  calendar_id varchar(10),
  work_date timestamp,
  work_hours numeric,
  day_desc varchar(40)
);
CREATE TABLE IF NOT EXISTS pps_ctl (
  std_calendar_id varchar(10)
);
