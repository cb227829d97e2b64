-- The runs of the firm's lists, read by "Durată liste". Create it in the firm's schema (the one
-- that holds npart), for example:
--   psql -h localhost -U postgres -c 'SET search_path TO firma' -f ToolPostgresConf/sql/durata_liste.sql
-- A run that has not finished yet has no data_sfarsit.
CREATE TABLE IF NOT EXISTS durata_liste (
    id           bigserial PRIMARY KEY,
    listid       integer   NOT NULL,
    nume_lista   text      NOT NULL,
    utilizator   text      NOT NULL,
    data_inceput timestamp NOT NULL DEFAULT now(),
    data_sfarsit timestamp,
    sql_lista    text
);
