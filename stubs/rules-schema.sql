CREATE TABLE Riu_Regex (Riu_id TEXT, InfoCode TEXT, Regex TEXT);
CREATE TABLE Riu_ParameterList (Riu_id TEXT, ParameterName TEXT, ParameterValue TEXT);
