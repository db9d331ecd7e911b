-- Stand-in (stubs/): the ERP's database (Sybase ASE in production), in PostgreSQL's dialect:
-- the tables and columns that the project's SQL reads there.
CREATE TABLE IF NOT EXISTS naj_bas_action_print (
  user_id varchar(20),
  print_id varchar(20),
  print_def varchar(1),
  print_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS bas_item_master (
  item_no varchar(40),
  item_name varchar(100),
  item_spk varchar(200),
  lot_ctl varchar(1)
);
CREATE TABLE IF NOT EXISTS bas_stockroom (
  stockroom varchar(10),
  loc_ctl varchar(1)
);
CREATE TABLE IF NOT EXISTS bas_item_loc (
  item_no varchar(40),
  stockroom varchar(10),
  loc_no varchar(20),
  loc_default varchar(1)
);
CREATE TABLE IF NOT EXISTS pur_purchase_master (
  pur_nbr varchar(20),
  vendor_id varchar(20),
  pur_head_status varchar(2)
);
CREATE TABLE IF NOT EXISTS pur_purchase_detail (
  pur_nbr varchar(20),
  pur_seq varchar(10),
  item_no varchar(40),
  pur_qty numeric,
  pur_unit varchar(10),
  stockroom varchar(10),
  plan_recv_date timestamp,
  rec_qty numeric,
  iqc_reject_qty numeric,
  rec_reject_qty numeric,
  overage_allow numeric,
  allow_qty_ctl varchar(1),
  pur_detail_status varchar(2),
  rs_type varchar(1)
);
CREATE TABLE IF NOT EXISTS inv_lot_master (
  item_no varchar(40),
  lot_nbr varchar(30),
  lot_spk_1 varchar(60),
  lot_spk_2 varchar(60),
  lot_spk_3 varchar(60),
  io_date timestamp,
  expire_date timestamp
);
CREATE TABLE IF NOT EXISTS pur_receive_master (
  kind varchar(10),
  rec_nbr varchar(20),
  rec_class varchar(1),
  rec_type varchar(1),
  vendor_id varchar(20)
);
CREATE TABLE IF NOT EXISTS pur_receive_detail (
  kind varchar(10),
  rec_nbr varchar(20),
  rec_seq varchar(10),
  rs_type varchar(1),
  item_no varchar(40),
  rec_unit varchar(10),
  rec_qty numeric,
  stockroom varchar(10),
  pur_nbr varchar(20),
  pur_seq varchar(10),
  iqc_acpt_qty numeric,
  iqc_reject_qty numeric,
  rec_detail_status varchar(2),
  transaction_code varchar(10)
);
