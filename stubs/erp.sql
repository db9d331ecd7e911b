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
  item_name varchar(120),
  item_unit varchar(10),
  item_status varchar(1),
  safety_qty numeric,
  item_spk varchar(200),
  lot_ctl varchar(1)
);
CREATE TABLE IF NOT EXISTS inv_item_balance (
  item_no varchar(40),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS inv_stockroom_balance (
  item_no varchar(40),
  stockroom varchar(10),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  demand_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS inv_loc_balance (
  item_no varchar(40),
  stockroom varchar(10),
  loc_no varchar(20),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  demand_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS inv_lot_balance (
  item_no varchar(40),
  stockroom varchar(10),
  lot_nbr varchar(30),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  demand_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS bas_stockroom (
  stockroom varchar(10),
  stockroom_name varchar(60),
  loc_ctl varchar(1)
);
CREATE TABLE IF NOT EXISTS sub_sof (
  so_nbr varchar(20),
  so_nbr_step varchar(10),
  item_no varchar(40),
  vendor_id varchar(20),
  so_status varchar(2),
  so_required_date timestamp,
  so_qty numeric,
  so_um varchar(10),
  rec_qty numeric,
  iqc_reject_qty numeric,
  rec_reject_qty numeric,
  fin_ware varchar(20),
  lot_nbr varchar(40),
  naj_steel_no varchar(40),
  naj_bar_qty numeric
);
CREATE TABLE IF NOT EXISTS sub_ctl (
  naj_offcut_share_yn varchar(1),
  noissue_inv_yn varchar(1),
  noissue_extend_qty numeric
);
CREATE TABLE IF NOT EXISTS sub_soi (
  so_nbr varchar(20),
  so_nbr_step varchar(10),
  item_no varchar(40),
  so_qty numeric,
  issue_qty numeric,
  pack_item_yn varchar(1)
);
CREATE TABLE IF NOT EXISTS naj_pps_pad (
  bar_code varchar(40),
  finish_yn varchar(1)
);
CREATE TABLE IF NOT EXISTS inv_bom (
  assy_no varchar(40),
  item_no varchar(40),
  qty_per numeric
);
CREATE TABLE IF NOT EXISTS bas_item_planned (
  item_no varchar(40),
  issure_type varchar(1)
);
CREATE TABLE IF NOT EXISTS bas_item_loc (
  item_no varchar(40),
  stockroom varchar(20),
  loc_no varchar(20),
  loc_default varchar(1)
);
