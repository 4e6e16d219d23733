The code to confirm your new e-mail address is {{model.code}}.
